/*
 * Keeps every inline of a TextBlock centred on its baseline while an attached boolean is true. The
 * change callback centres the inlines at once, then hooks Loaded to centre again and subscribe to
 * Text changes through a shared property descriptor, and hooks Unloaded to drop that subscription.
 * Each handler is removed before it is added, so enabling twice leaves one copy of each. Turning
 * the property off unhooks all three.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Baml2006;
using System.Windows.Controls;
using System.Windows.Documents;
using Caliburn.Micro;

namespace CalsaTra.AttachedProperties
{
    public static class TextBlockAttached
    {
        /// <summary>
        /// When true, every inline of the TextBlock is centred on its baseline, and recentred when
        /// Text changes or it loads.
        /// </summary>
        public static readonly DependencyProperty CenterBaselineProperty = DependencyProperty.RegisterAttached(
            "CenterBaseline",
            typeof(bool),
            typeof(TextBlockAttached),
            new FrameworkPropertyMetadata(
                false,
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(CenterBaselineChanged)
            )
        );
        
        public static bool GetCenterBaseline(DependencyObject obj) => (bool)obj.GetValue(CenterBaselineProperty);

        public static void SetCenterBaseline(DependencyObject obj, bool value) => obj.SetValue(CenterBaselineProperty, value);

        private static void CenterBaselineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Turning the property off removes the handlers but does not restore the alignment.
            if ((bool)e.NewValue)
            {
                if (d is TextBlock textBlock)
                {
                    CenterAllInlines(textBlock, EventArgs.Empty);
                    // Setting Text rebuilds the inlines, so they must be centred again after each
                    // change.
                    if (textBlock.IsLoaded)
                    {
                        // Loaded has already fired for a loaded TextBlock, so the Text
                        // subscription is made here directly.
                        AttachTextChanged(textBlock, EventArgs.Empty);
                    }
                    textBlock.Loaded -= CenterAllInlines;
                    textBlock.Loaded += CenterAllInlines;
                    textBlock.Loaded -= AttachTextChanged;
                    textBlock.Loaded += AttachTextChanged;
                    textBlock.Unloaded -= DetachTextChanged;
                    textBlock.Unloaded += DetachTextChanged;
                }
            }
            else if (d is TextBlock offTextBlock)
            {
                // Detaching first stops a loaded TextBlock from reacting to later Text changes
                // once the property is off.
                DetachTextChanged(offTextBlock, EventArgs.Empty);
                offTextBlock.Loaded -= CenterAllInlines;
                offTextBlock.Loaded -= AttachTextChanged;
                offTextBlock.Unloaded -= DetachTextChanged;
            }
        }

        private static void AttachTextChanged(object sender, EventArgs e)
        {
            if (sender is TextBlock textBlock)
            {
                // Removing first keeps a single subscription when Loaded fires again after the
                // element is re-added to the tree.
                TextBlockTextChangedDescriptor.RemoveValueChanged(textBlock, CenterAllInlines);
                TextBlockTextChangedDescriptor.AddValueChanged(textBlock, CenterAllInlines);
            }
        }

        private static void DetachTextChanged(object sender, EventArgs e)
        {
            if (sender is TextBlock textBlock)
            {
                // Dropping the subscription on unload keeps the static descriptor from holding a
                // reference to the TextBlock.
                TextBlockTextChangedDescriptor.RemoveValueChanged(textBlock, CenterAllInlines);
            }
        }

        /// <summary>
        /// One descriptor serves every TextBlock; AddValueChanged registers handlers per TextBlock
        /// instance.
        /// </summary>
        private static readonly DependencyPropertyDescriptor TextBlockTextChangedDescriptor = DependencyPropertyDescriptor.FromProperty(
            TextBlock.TextProperty,
            typeof(TextBlock)
        );

        private static void CenterAllInlines(object sender, EventArgs e)
        {
            if (sender is TextBlock textBlock)
            {
                // Caliburn.Micro's Apply runs the assignment on each inline in the collection.
                textBlock.Inlines.Apply((Inline i) => i.BaselineAlignment = BaselineAlignment.Center);
                // Setting FlowDirection to its own value is meant to make the TextBlock lay out
                // and render again.
                textBlock.FlowDirection = textBlock.FlowDirection;
            }
        }
    }
}
