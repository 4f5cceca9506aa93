using System.Windows.Controls;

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
    }
}
