/*
 * Code-behind for the settings window. A tab click activates the clicked screen on the window's
 * view model, then scrolls to the top and focuses the active item. Size, state and location
 * changes are passed on only when the DataContext is a SettingsWindowViewModel. Custom minimize,
 * restore and maximize handlers set WindowState, adjust the size caps and move keyboard focus to
 * the other size button.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using CalsaTra.Common.Domain.Log;
using CalsaTra.General.Screens;

namespace CalsaTra.Settings
{
    public partial class SettingsWindowView : B2BWindow
    {
        public SettingsWindowView()
        {
            InitializeComponent();
        }

        void FocusActiveItem(object sender, RoutedEventArgs e)
        {
            // Input priority runs after pending render and loaded work already queued, so
            // scrolling and focusing act on the newly activated item.
            Dispatcher.BeginInvoke(() =>
            {
                ActiveItemScroll.ScrollToTop();
                FocusActiveItem();
            }, DispatcherPriority.Input);
        }

        private async void SelectTab(object sender, RoutedEventArgs e)
        {
            // Both patterns must match; an element whose DataContext is not a SettingsScreen does
            // nothing.
            if (DataContext is SettingsWindowViewModel viewModel && sender is FrameworkElement { DataContext: SettingsScreen screen })
            {
                await viewModel.ActivateItemAsync(screen);
                FocusActiveItem(sender, e);
            }
        }

        internal void FocusActiveItem()
        {
            ActiveItem.Focus();
        }

        /// <summary>
        /// Hands the window's size, state and position changes to the view model, which stores them
        /// for the next opening.
        /// </summary>
        private async void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (DataContext is SettingsWindowViewModel viewModel)
            {
                await viewModel.SizeChanged(e);
            }
        }

        private async void OnStateChanged(object sender, EventArgs e)
        {
            if (DataContext is SettingsWindowViewModel viewModel)
            {
                await viewModel.StateChanged(this);
            }
        }

        private async void OnLocationChanged(object sender, EventArgs e)
        {
            if (DataContext is SettingsWindowViewModel viewModel)
            {
                await viewModel.LocationChanged(this);
            }
        }

        void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            Log?.Info("User: Minimize window");
            WindowState = WindowState.Minimized;
        }

        void RestoreWindow(object sender, RoutedEventArgs e)
        {
            Log?.Info("User: Restore window");
            var isKeyboardFocused = RestoreButton.IsKeyboardFocused;
            WindowState = WindowState.Normal;
            // Removes the caps set by MaximizeWindow.
            MaxWidth = MaxHeight = double.PositiveInfinity;

            if (isKeyboardFocused)
            {
                // Moves keyboard focus to Maximize only when Restore held it, deferred until the
                // state change is processed.
                Dispatcher.BeginInvoke(() => { MaximizeButton.Focus(); }, DispatcherPriority.Input);
            }
        }

        void MaximizeWindow(object sender, RoutedEventArgs e)
        {
            Log?.Info("User: Maximize window");
            var isKeyboardFocused = MaximizeButton.IsKeyboardFocused;
            WindowState = WindowState.Maximized;
            // Caps the maximized size at the work area plus 10 each way; a 1920 by 1040 work area
            // allows up to 1930 by 1050.
            MaxHeight = SystemParameters.WorkArea.Height + 10;
            MaxWidth = SystemParameters.WorkArea.Width + 10;
            if (isKeyboardFocused)
            {
                Dispatcher.BeginInvoke(() => { RestoreButton.Focus(); }, DispatcherPriority.Input);
            }
        }
    }
}
