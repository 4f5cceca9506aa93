using System.Windows.Controls;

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
    }
}
