/*
 * Window base that applies the "DefaultWindow" style and exposes a settable logger. On ShowAppCmd,
 * it restores and focuses the topmost window it owns.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Shell;

namespace CalsaTra.General.Screens
{
    public class B2BWindow : Window, ILoggingView, IListen<ShowAppCmd>
    {
        public B2BWindow()
        {
            // FindResource throws if no resource with this key can be found.
            Style = (Style)FindResource("DefaultWindow");
        }

        public ILog Log { protected get; set; }

        public Task Handle(ShowAppCmd a) => SyncTask.Run(() =>
        {
            Window win = this;
            // Descends through the last owned window at each level, so a dialog on top receives
            // focus rather than its owner.
            while (win.OwnedWindows.Count != 0)
                win = win.OwnedWindows.OfType<Window>().Last();

            if (WindowState.Minimized.Equals(win.WindowState))
                win.WindowState = WindowState.Normal;

            if (Visibility.Hidden.Equals(win.Visibility))
                win.Show();

            win.Activate();
        });
    }
}
