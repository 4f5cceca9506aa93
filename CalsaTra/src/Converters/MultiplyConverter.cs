/*
 * Scales a bound double by a factor given as the converter parameter, for example to size one
 * element relative to another.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CalsaTra.Converters
{
    public class MultiplyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!targetType.IsAssignableFrom(typeof(double)))
            {
                throw new ApplicationException(
                    $"{nameof(MultiplyConverter)} targetType NOT 'double', but {targetType}!");
            }

            // Only a boxed double passes; a bound int or decimal throws.
            if (!(value is double v))
            {
                throw new ApplicationException(
                    $"{nameof(MultiplyConverter)} got NOT a 'double', but {value}!");
            }

            // Parsing uses the invariant culture, so "0.5" is read the same under every UI
            // culture. A null parameter fails to parse and throws. Example: value 200 with
            // parameter "0.5" gives 100.
            if (!double.TryParse(parameter?.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var by))
            {
                throw new ApplicationException(
                    $"{nameof(MultiplyConverter)} couldn't parse parameter to 'double': {parameter}!");
            }

            return v * by;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
