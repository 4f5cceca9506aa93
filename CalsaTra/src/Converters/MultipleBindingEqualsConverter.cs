/*
 * Reports whether all values of a multi-binding are equal by comparing each one against the first.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace CalsaTra.Converters
{
    public class MultipleBindingEqualsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!targetType.IsAssignableFrom(typeof(bool)))
            {
                throw new ApplicationException(
                    $"{nameof(MultipleBindingEqualsConverter)} targetType NOT 'bool', but {targetType}!");
            }

            // With no values this is null and the Skip below is empty, so All returns true; a
            // single value also gives true.
            var firstValue = values.FirstOrDefault();
            // Static Equals treats two nulls as equal and compares boxed values by type and value,
            // so a boxed int 3 and a boxed long 3 differ.
            return values.Skip(1).All(v => Equals(firstValue, v));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
