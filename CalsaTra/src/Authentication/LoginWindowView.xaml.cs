/*
 * Code-behind for the login window. It handles the minimize, restore and maximize buttons, logs
 * each action, and sets WindowState and the size limits.
 */
using System.Windows;
using CalsaTra.General.Screens;

namespace CalsaTra.Authentication
{
    public partial class LoginWindowView
    {
        public LoginWindowView()
        {
            InitializeComponent();
        }

        private void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            Log?.Info("User: Minimize window");
            WindowState = WindowState.Minimized;
        }

        private void RestoreWindow(object sender, RoutedEventArgs e)
        {
            Log?.Info("User: Restore window");
            WindowState = WindowState.Normal;

            // Removes the size caps set by MaximizeWindow, so the restored window is no longer
            // limited to the work area.
            MaxWidth = MaxHeight = double.PositiveInfinity;
        }

        private void MaximizeWindow(object sender, RoutedEventArgs e)
        {
            Log?.Info("User: Maximize window");

            WindowState = WindowState.Maximized;

            // real screen maximized size
            MaxHeight = SystemParameters.WorkArea.Height + 10;
            MaxWidth = SystemParameters.WorkArea.Width + 10;
        }
    }
}
