/*
 * Runs the same all-equal test as the boolean equality converter and turns it into visibility:
 * Visible when every value matches the first, otherwise Collapsed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace CalsaTra.Converters
{
    public class MultipleBindingEqualsToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!targetType.IsAssignableFrom(typeof(Visibility)))
            {
                throw new ApplicationException(
                    $"{nameof(MultipleBindingEqualsToVisibilityConverter)} targetType NOT 'Visibility', but {targetType}!");
            }

            var firstValue = values.FirstOrDefault();
            // Empty or single-value input counts as equal and so yields Visible. Values are
            // compared with static Equals, so nulls match each other.
            var isEqual = values.Skip(1).All(v => Equals(firstValue, v));

            return isEqual ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
