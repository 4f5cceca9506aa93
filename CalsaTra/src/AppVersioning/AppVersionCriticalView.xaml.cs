/*
 * Code-behind for a window whose content comes entirely from its XAML markup.
 */
using CalsaTra.General.Screens;

namespace CalsaTra.AppVersioning
{
    public partial class AppVersionCriticalView : B2BWindow
    {
        public AppVersionCriticalView()
        {
            InitializeComponent();
        }
    }
}
