/*
 * Maps a bool to Visibility with the sense inverted: false shows the element and true hides it. A
 * null value and the converter parameter decide how the element is hidden.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CalsaTra.Converters
{
    public class InverseBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!targetType.IsAssignableFrom(typeof(Visibility)))
            {
                throw new ApplicationException(
                    $"{nameof(InverseBooleanToVisibilityConverter)} targetType NOT 'Visibility', but {targetType}!");
            }

            // A null source counts as true, so an unset binding hides the element.
            if (value == null)
            {
                value = true;
            }

            if (!(value is bool v))
            {
                throw new ApplicationException(
                    $"{nameof(InverseBooleanToVisibilityConverter)} got NOT a 'bool', but {value}!");
            }

            // Any non-null parameter, whatever its value, selects Hidden, which keeps the
            // element's layout space. Without a parameter the element is Collapsed and takes no
            // space.
            var hiddenValue = parameter == null ? Visibility.Collapsed : Visibility.Hidden;

            return !v ? Visibility.Visible : hiddenValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
