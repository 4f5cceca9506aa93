/*
 * Code-behind that passes the protocol under a clicked element to the view model's SelectProtocol,
 * which asks for confirmation and then resets the shown selection.
 */
using System.Windows;
using System.Windows.Controls;
using CalsaTra.Domain2.Settings.VpnProtocol;

namespace CalsaTra.Settings
{
    public partial class VpnProtocolSettingsView : UserControl
    {
        /// <summary>
        /// The view's data comes from VpnProtocolSettingsViewModel.
        /// </summary>
        public VpnProtocolSettingsView()
        {
            InitializeComponent();
        }

        private async void SelectProtocol(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored until the view model is set, or when the element's data context
            // is not a protocol selection.
            if (DataContext is VpnProtocolSettingsViewModel viewModel && sender is FrameworkElement { DataContext: VpnProtocolSettingSelection protocol })
            {
                await viewModel.SelectProtocol(protocol);
            }
        }
    }
}
