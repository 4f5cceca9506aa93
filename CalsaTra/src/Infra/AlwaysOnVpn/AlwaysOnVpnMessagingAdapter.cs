/*
 * Satisfies the domain's temporary-off request by sending StartAlwaysOnVpnTemporaryOffCmd through
 * the messaging client. The returned task is the send itself.
 */
using System.Threading.Tasks;
using CalsaTra.Domain2.AlwaysOnVpn;
using CalsaTra.Infra.ServiceCommunication;
using CalsaTra.ServiceContracts.AlwaysOnVpn.AppMessages;

namespace CalsaTra.Infra.AlwaysOnVpn
{
    public class AlwaysOnVpnMessagingAdapter : IAlwaysOnVpnTemporaryOff
    {
        private readonly IMessagingClient _appMessaging;

        public AlwaysOnVpnMessagingAdapter(IMessagingClient appMessaging)
        {
            _appMessaging = appMessaging;
        }

        public Task Start() => _appMessaging.Command(new StartAlwaysOnVpnTemporaryOffCmd());
    }
}
