/*
 * Translates a layout HorizontalAlignment into the matching TextAlignment, so text follows its
 * element's alignment. Convert validates the target type and the value, then hands the one-to-one
 * mapping to Map. Converting back throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CalsaTra.Converters
{
    public class HorizontalToTextAlignmentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!targetType.IsAssignableFrom(typeof(TextAlignment)))
            {
                throw new ApplicationException(
                    $"{nameof(HorizontalToTextAlignmentConverter)} targetType NOT 'TextAlignment', but {targetType}!");
            }

            if (!(value is HorizontalAlignment ha))
            {
                throw new ApplicationException(
                    $"{nameof(HorizontalToTextAlignmentConverter)} got NOT a 'HorizontalAlignment', but {value}!");
            }

            return Map(ha);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stretch has no TextAlignment of the same name, so it maps to Justify. The discard arm is
        /// reached only by a value cast from an undefined integer, and it throws rather than
        /// guessing.
        /// </summary>
        private static TextAlignment Map(HorizontalAlignment ha)
        {
            return ha switch
            {
                HorizontalAlignment.Center => TextAlignment.Center,
                HorizontalAlignment.Left => TextAlignment.Left,
                HorizontalAlignment.Right => TextAlignment.Right,
                HorizontalAlignment.Stretch => TextAlignment.Justify,
                _ => throw new ArgumentException($"Unknown {nameof(HorizontalAlignment)}: {ha}")
            };
        }
    }
}
