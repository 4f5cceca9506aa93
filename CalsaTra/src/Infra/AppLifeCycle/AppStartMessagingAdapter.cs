/*
 * Listens for GoToLoadingCmd on the app's event bus and answers it by sending AppStartedEvent to
 * the service through the messaging client.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Infra.ServiceCommunication;
using CalsaTra.ServiceContracts.AppLifecycle;
using CalsaTra.Shell;

namespace CalsaTra.Infra.AppLifeCycle
{
    public class AppStartMessagingAdapter : IListen<GoToLoadingCmd>
    {
        private readonly IMessagingClient _appMessaging;

        public AppStartMessagingAdapter(IMessagingClient appMessaging)
        {
            _appMessaging = appMessaging;
        }

        public Task Handle(GoToLoadingCmd e) => _appMessaging.Command(new AppStartedEvent());
    }
}
