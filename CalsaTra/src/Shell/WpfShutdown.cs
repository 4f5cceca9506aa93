using System.Windows;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain2.Shutdown;

namespace CalsaTra.Shell
{
    /// <summary>
    /// Ends the WPF application on the UI thread; the application's exit then releases the app's
    /// resources.
    /// </summary>
    public class WpfShutdown : IShutdown
    {
        private readonly IMainThread _mainThread;
        private readonly ILog _log;

        public WpfShutdown(IMainThread mainThread, ILog log)
        {
            _mainThread = mainThread;
            _log = log;
        }

        public void Shutdown(string caller)
        {
            _log.Info($"Shutting down the app, asked by {caller}.");
            _mainThread.InvokeAsync(() => Application.Current?.Shutdown());
        }
    }
}
