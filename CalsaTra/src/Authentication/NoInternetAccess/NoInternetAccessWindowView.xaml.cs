/*
 * Code-behind for the no-internet-access window, whose tray button hides the window rather than
 * closing it.
 */
using System.Windows;
using CalsaTra.General.Screens;

namespace CalsaTra.Authentication.NoInternetAccess
{
    public partial class NoInternetAccessWindowView
    {
        public NoInternetAccessWindowView()
        {
            InitializeComponent();
        }

        private void HideToTray(object sender, RoutedEventArgs e)
        {
            Hide();
        }
    }
}
