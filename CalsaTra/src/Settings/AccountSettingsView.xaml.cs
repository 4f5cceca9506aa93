/*
 * Code-behind that turns a click on an MFA method row into a view-model call, disabling the method
 * if enabled and enabling it otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using CalsaTra.Domain2.MfaShared;

namespace CalsaTra.Settings
{
    public partial class AccountSettingsView : UserControl
    {
        /// <summary>
        /// The view only declares named elements for binding.
        /// </summary>
        public AccountSettingsView()
        {
            InitializeComponent();
        }

        private async void ToggleMfaMethod(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the view and the clicked element both carry data contexts of
            // the expected types.
            if (DataContext is AccountSettingsViewModel viewModel && sender is FrameworkElement { DataContext: MfaConfigurationItem item })
            {
                await (item.Enabled ? viewModel.DisableMfaMethod(item) : viewModel.EnableMfaMethod(item));
            }
        }
    }
}
