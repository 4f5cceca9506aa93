using System.Windows;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.General.Screens;

namespace CalsaTra.General.Helpers
{
    /// <summary>
    /// View wiring and logging shared by B2BScreen and B2BConductor.
    /// </summary>
    public class B2BScreensHelper
    {
        private readonly IEvents _events;
        private readonly ILog _log;

        public B2BScreensHelper(IEvents events, ILog log)
        {
            _events = events;
            _log = log;
        }

        /// <summary>
        /// Publishes a message created from XAML (General.Message) and marks the routed event handled.
        /// </summary>
        public void PublishMessage(object message, RoutedEventArgs e)
        {
            e.Handled = true;
            _events.PublishAndForget(message);
        }

        /// <summary>
        /// Views that listen to messages are subscribed; other views are left alone.
        /// </summary>
        public void RegisterViewAsListener(object view)
        {
            if (view is IListen listener)
                _events.Subscribe(listener);
        }

        public void SetLoggerToView(object view)
        {
            if (view is ILoggingView loggingView)
                loggingView.Log = _log;
        }

        public void LogViewModelActivated() => _log.Info("Activated");

        public void LogViewModelDeactivated() => _log.Info("Deactivated");
    }
}
