/*
 * Tells the service that the app is shutting down and blocks the caller for at most two seconds.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Domain2.Shutdown;
using CalsaTra.Infra.ServiceCommunication;
using CalsaTra.ServiceContracts.AppLifecycle;

namespace CalsaTra.Infra.AppLifeCycle
{
    public class AppShutdownNotifier : IAppShutdownNotifier
    {
        private static readonly TimeSpan NotifyTimeout = TimeSpan.FromSeconds(2);

        private readonly IMessagingClient _messaging;

        public AppShutdownNotifier(IMessagingClient messaging)
        {
            _messaging = messaging;
        }

        public void NotifyAndWait()
        {
            // Wait returns false on timeout and shutdown goes on without cancelling the send. A
            // fault within the timeout surfaces as AggregateException.
            Task.Run(() => _messaging.Command(new AppIsShuttingDownEvent())).Wait(NotifyTimeout);
        }
    }
}
