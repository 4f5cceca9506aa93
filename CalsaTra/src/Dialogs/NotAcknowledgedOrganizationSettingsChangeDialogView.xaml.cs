/*
 * Code-behind for a window whose only job is loading its XAML-defined component tree.
 */
using CalsaTra.General.Screens;

namespace CalsaTra.Dialogs
{
    public partial class NotAcknowledgedOrganizationSettingsChangeDialogView : B2BWindow
    {
        public NotAcknowledgedOrganizationSettingsChangeDialogView()
        {
            InitializeComponent();
        }
    }
}
