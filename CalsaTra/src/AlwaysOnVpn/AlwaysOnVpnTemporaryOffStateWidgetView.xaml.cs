/*
 * Code-behind for a user control that shows the always-on VPN temporary-off state and lets the
 * user start a temporary turn-off from a hyperlink. Two string dependency properties hold
 * replacement description texts, which default to resource strings. A bubbling routed event lets a
 * parent react after the click. The click handler finds its view model through the DataContext of
 * the Content element, not through this control's own DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CalsaTra.AlwaysOnVpn
{
    public partial class AlwaysOnVpnTemporaryOffStateWidgetView : UserControl
    {
        /// <summary>
        /// The default value comes from the resource texts, so a host sets this property only to
        /// replace the wording.
        /// </summary>
        public static readonly DependencyProperty AlternativeAdminEnabledDescriptionProperty =
            DependencyProperty.Register(
                nameof(AlternativeAdminEnabledDescription),
                typeof(string),
                typeof(AlwaysOnVpnTemporaryOffStateWidgetView),
                new FrameworkPropertyMetadata(CalsaTra.Resources.Texts.AlwaysOnVpnTemporaryOffAllowedAdminEnabledDescription));

        public static readonly DependencyProperty AlternativeYouEnabledDescriptionProperty =
            DependencyProperty.Register(
                nameof(AlternativeYouEnabledDescription),
                typeof(string),
                typeof(AlwaysOnVpnTemporaryOffStateWidgetView),
                new FrameworkPropertyMetadata(CalsaTra.Resources.Texts.AlwaysOnVpnTemporaryOffAllowedYouEnabledDescription));

        /// <summary>
        /// Bubbling, so any ancestor can handle it. It is raised only after the view model's
        /// turn-off call has been started.
        /// </summary>
        public static readonly RoutedEvent AdditionalActionOnHyperlinkClickEvent =
            EventManager.RegisterRoutedEvent(
                nameof(AdditionalActionOnHyperlinkClick),
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(AlwaysOnVpnTemporaryOffStateWidgetView));

        public AlwaysOnVpnTemporaryOffStateWidgetView()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler AdditionalActionOnHyperlinkClick
        {
            add { AddHandler(AdditionalActionOnHyperlinkClickEvent, value); }
            remove { RemoveHandler(AdditionalActionOnHyperlinkClickEvent, value); }
        }

        public string AlternativeAdminEnabledDescription
        {
            get => (string)GetValue(AlternativeAdminEnabledDescriptionProperty);
            set => SetValue(AlternativeAdminEnabledDescriptionProperty, value);
        }

        public string AlternativeYouEnabledDescription
        {
            get => (string)GetValue(AlternativeYouEnabledDescriptionProperty);
            set => SetValue(AlternativeYouEnabledDescriptionProperty, value);
        }

        private void TemporaryTurnOff(object sender, RoutedEventArgs e)
        {
            // If Content has no view model of the expected type, the click throws rather than
            // doing nothing.
            if (Content is FrameworkElement element
                && element.DataContext is AlwaysOnVpnTemporaryOffStateWidgetViewModel viewModel)
            {
                // The returned task is not awaited, so the event below is raised without waiting
                // for the turn-off to finish.
                viewModel.TemporaryTurnOff();
            }
            else
            {
                throw new InvalidOperationException(
                    $"Expected {nameof(Content)}.{nameof(DataContext)} to by " +
                    $"{nameof(AlwaysOnVpnTemporaryOffStateWidgetViewModel)}.");
            }

            RaiseEvent(new RoutedEventArgs(AdditionalActionOnHyperlinkClickEvent));
        }
    }
}
