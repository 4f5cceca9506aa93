/*
 * Joins a multi-binding's strings into a bulleted text with one string per line. Null and empty
 * strings are dropped first. If fewer than two remain, the single string, or null, is returned
 * without a bullet. Otherwise each line gets a bullet and, unless it already ends with it, the
 * separator given as the parameter.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Data;

namespace CalsaTra.Converters
{
    // takes an input as an Array of strings and returns bulleted string using separator as parameter
    // when just single element is passed, returns just one element
    public class TextsToBulletListConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!targetType.IsAssignableFrom(typeof(string)))
            {
                throw new ApplicationException(
                    $"{nameof(TextsToBulletListConverter)} targetType NOT 'string', but {targetType}!");
            }

            if (!(parameter is null) && !(parameter is string))
            {
                throw new ApplicationException(
                    $"{nameof(TextsToBulletListConverter)} parameter NOT 'string', but {parameter?.GetType()}!");
            }

            // Cast throws if a bound value is neither a string nor null.
            var elements = values.Cast<string>().Where(s => !string.IsNullOrEmpty(s)).ToArray();

            if (elements.Length < 2)
            {
                return elements.FirstOrDefault();
            }

            var separator = (string)parameter ?? string.Empty;
            
            var sb = new StringBuilder();
            foreach (var text in elements)
            {
                sb.Append("• ");
                sb.Append(text);
                // An empty or null separator adds nothing, since every string ends with the empty
                // string. Example: {"a", "b."} with "." gives "• a." and "• b." on two lines.
                sb.AppendLine(text.EndsWith(separator) ? string.Empty : separator);
            }
            // Two characters match the Windows line break written by the last AppendLine.
            sb.Length -= 2; // Trim the last new line

            return sb.ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
