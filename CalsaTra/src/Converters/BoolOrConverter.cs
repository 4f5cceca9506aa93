/*
 * Combines several bound booleans from a WPF multi-binding into one logical OR. Convert checks the
 * target type, then every value, and only then evaluates. ConvertBack is not supported, so the
 * binding must be one-way.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace CalsaTra.Converters
{
    public class BoolOrConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Passes for both bool and object targets, since either can hold a bool.
            if (!targetType.IsAssignableFrom(typeof(bool)))
            {
                throw new ApplicationException(
                    $"{nameof(BoolOrConverter)} targetType NOT 'bool', but {targetType}!");
            }

            // if value is bool, checks that it has input onle 'bool' types, other way throws exception
            foreach (object value in values)
            {
                if (!(value is bool))
                {
                    throw new ApplicationException(
                        $"{nameof(BoolOrConverter)} got NOT a 'bool', but {value}!");
                }
            }

            // Any over no values yields false, so an empty multi-binding gives false; {false,
            // true} gives true.
            return values.Cast<bool>().Any(v => v);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
