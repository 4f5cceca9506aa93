/*
 * Shows the converter parameter as text only while a bound bool is true. The target type, value
 * and parameter are checked in that order. Any mismatch throws, even when the value is false and
 * the parameter would not be used.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CalsaTra.Converters
{
    // if value is true -> return parameter text, if false -> return null
    public class BoolToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!targetType.IsAssignableFrom(typeof(string)))
            {
                throw new ApplicationException(
                    $"{nameof(BoolToTextConverter)} targetType NOT 'string', but {targetType}!");
            }

            if (!(value is bool v))
            {
                throw new ApplicationException(
                    $"{nameof(BoolToTextConverter)} got NOT a 'bool', but {value}!");
            }

            if (!(parameter is string p))
            {
                throw new ApplicationException(
                    $"{nameof(BoolToTextConverter)} got parameter NOT a 'string', but {parameter}!");
            }

            // For example, true with parameter "Busy" yields "Busy"; false yields null, not an
            // empty string.
            return !v ? null : p;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
