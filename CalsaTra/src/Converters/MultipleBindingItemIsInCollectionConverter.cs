/*
 * Decides whether the first bound value is an element of the collection bound second. The checks
 * run in order: target type, exactly two values, an enumerable second value, and the item's
 * runtime type matching the collection's first generic argument. Only after all of them pass is
 * membership tested.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace CalsaTra.Converters
{
    public class MultipleBindingItemIsInCollectionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Both bool and object targets pass this check, as the message says.
            if (!targetType.IsAssignableFrom(typeof(bool)))
            {
                throw new ApplicationException(
                    $"{nameof(MultipleBindingItemIsInCollectionConverter)} targetType NOT 'bool' or 'object' but {targetType}!");
            }

            if (values.Length != 2)
            {
                throw new ApplicationException(
                    $"{nameof(MultipleBindingItemIsInCollectionConverter)} got NOT 2 bound values but {values.Length}.");
            }

            if (!(values[1] is IEnumerable other))
            {
                throw new ApplicationException(
                    $"{nameof(MultipleBindingItemIsInCollectionConverter)} second parameter was expected to by IEnumerable but was {values[1].GetType()}.");
            }

            // Exact type equality is required, so an item of a derived type checked against a
            // collection of its base type is rejected.
            if (values[0].GetType() != values[1].GetType().GetGenericArguments()[0])
            {
                throw new ApplicationException(
                    $"{nameof(MultipleBindingItemIsInCollectionConverter)} expected single parameter type and generic type of collection to match ({values[0].GetType()} != {other.GetType().GetGenericArguments()[0]}).");
            }

            // Contains over the object sequence uses default equality, so boxed values match by
            // value and other objects match through their Equals.
            return other.Cast<object>().Contains(values[0]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
