/*
 * Tray icon code-behind: a double-click on the icon publishes a show-app command through the view
 * model, passing the routed event args along.
 */
using System.Windows;
using CalsaTra.Shell;
using Hardcodet.Wpf.TaskbarNotification;

namespace CalsaTra.TrayIcon
{
    public partial class TrayIconView : TaskbarIcon
    {
        public TrayIconView()
        {
            InitializeComponent();
        }

        private TrayIconViewModel? ViewModel => DataContext as TrayIconViewModel;

        private void OnTrayMouseDoubleClick(object sender, RoutedEventArgs e) => ViewModel?.PublishMessage(new ShowAppCmd(), e);
    }
}
