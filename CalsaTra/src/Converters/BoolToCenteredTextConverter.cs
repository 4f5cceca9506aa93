/*
 * Turns a bound bool into a text alignment: true centres the text and false aligns it left. A
 * wrong target type or a non-bool value throws instead of falling back to a default.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CalsaTra.Converters
{
    public class BoolToCenteredTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!targetType.IsAssignableFrom(typeof(TextAlignment)))
            {
                throw new ApplicationException(
                    $"{nameof(BoolToCenteredTextConverter)} targetType NOT 'TextAlignment', but {targetType}!");
            }

            // A null or unset source value is not a bool, so it throws here as well.
            if (!(value is bool v))
            {
                throw new ApplicationException(
                    $"{nameof(BoolToCenteredTextConverter)} got NOT a 'bool', but {value}!");
            }

            return v ? TextAlignment.Center : TextAlignment.Left;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
