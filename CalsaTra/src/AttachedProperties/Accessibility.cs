/*
 * Lets XAML name an element for accessibility from another element's Text. Setting LabeledWith
 * binds AutomationProperties.Name on the target to the source's Text property. If the target is a
 * ContentControl or a TextBlock, a MultiBinding puts the target's own Content or Text in front, so
 * a change on either side recomputes the name. Setting the property to null, or to anything that
 * is not a FrameworkElement, removes the binding.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;

namespace CalsaTra.AttachedProperties
{
    /// <summary>
    /// Accessibility Attached Properties[Accessibility]
    /// </summary>
    public static class Accessibility
    {
        private const string LabeledWith = nameof(LabeledWith);

        public static readonly DependencyProperty LabeledWithProperty =
            DependencyProperty.RegisterAttached(
                nameof(LabeledWith),
                typeof(FrameworkElement),
                typeof(Accessibility),
                new PropertyMetadata(null, OnLabeledWithChanged));

        public static void SetLabeledWith(DependencyObject d, FrameworkElement value)
        {
            d.SetValue(LabeledWithProperty, value);
        }

        public static FrameworkElement GetLabeledWith(DependencyObject d)
        {
            return (FrameworkElement)d.GetValue(LabeledWithProperty);
        }

        private static void OnLabeledWithChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only FrameworkElement targets are handled; on any other DependencyObject the value
            // is stored but has no effect.
            if (d is not FrameworkElement target) { return; }

            // A null or non-FrameworkElement source removes any Name binding left by an earlier
            // assignment.
            if (e.NewValue is not FrameworkElement source)
            {
                BindingOperations.ClearBinding(target, AutomationProperties.NameProperty);
                return;
            }

            // Plain binding when there's no self-text to prepend (no ContentControl/TextBlock).
            Binding sourceOnlyBinding = new Binding("Text")
            {
                Source = source
            };

            string selfTextPropertyName = SelfTextPropertyName(target);
            if (selfTextPropertyName == null)
            {
                BindingOperations.SetBinding(target, AutomationProperties.NameProperty, sourceOnlyBinding);
                return;
            }

            // MultiBinding so either input updating re-derives Name.
            MultiBinding combined = new MultiBinding
            {
                StringFormat = "{0} {1}",
                Bindings =
                {
                    new Binding(selfTextPropertyName)
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.Self)
                    },
                    sourceOnlyBinding
                }
            };

            // Example: a Button with Content "Save" labelled by an element whose Text is "draft"
            // gets the Name "Save draft". An empty Text still leaves the trailing space from the
            // format.
            BindingOperations.SetBinding(target, AutomationProperties.NameProperty, combined);
        }

        private static string SelfTextPropertyName(FrameworkElement target)
        {
            // ContentControl is tested first. Any other element type returns null and gets the
            // binding to the source's Text alone.
            return target switch
            {
                ContentControl => nameof(ContentControl.Content),
                TextBlock => nameof(TextBlock.Text),
                _ => null
            };
        }
    }
}
