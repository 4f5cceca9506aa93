/*
 * Builds screen-reader text for a setup key shown in space-separated groups. The text starts with
 * the key label, then gives each group after a period, with its characters split by commas so they
 * are read one at a time. Convert accepts only a string or null.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace CalsaTra.Converters
{
    public class TotpSecretToAccessibilityTextConverter: IValueConverter
    {
        private const string CharacterSeparator = ", ";
        private const string GroupSeparator = ". ";
        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!targetType.IsAssignableFrom(typeof(string)))
            {
                throw new ApplicationException(string.Format("{0} targetType NOT 'string', but {1}!",nameof(TotpSecretToAccessibilityTextConverter), targetType));
            }

            if (value != null && !(value is string))
            {
                throw new ApplicationException(string.Format("{0} got NOT a 'string', but {1}!", nameof(TotpSecretToAccessibilityTextConverter), value));
            }
            
            return GetAccessibilityText((string)value);
        }

        public static string GetAccessibilityText(string totpSecretWithSpaces)
        {
            // Null or empty input yields the label alone, with no separator after it.
            if (string.IsNullOrEmpty(totpSecretWithSpaces))
            {
                return Resources.Texts.AccessibilityMfaSetupKey;
            }
            StringBuilder stringBuilder = new StringBuilder(Resources.Texts.AccessibilityMfaSetupKey);

            // Each group is preceded by the group separator, so "AB CD" gives the label followed
            // by ". A, B. C, D"; consecutive spaces make empty groups that add only ". ".
            foreach (var group in totpSecretWithSpaces.Split(' '))
            {
                stringBuilder.Append(GroupSeparator)
                    .Append(string.Join(CharacterSeparator, group.ToCharArray()));
            }

            return stringBuilder.ToString();
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
