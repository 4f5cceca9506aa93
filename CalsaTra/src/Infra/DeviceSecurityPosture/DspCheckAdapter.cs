/*
 * Implements IDspCheck by sending ForceDspCurrentStatusCheckCmd to the service; the returned task
 * is the command send.
 */
using System.Threading.Tasks;
using CalsaTra.Domain2.DeviceSecurityPosture;
using CalsaTra.Infra.ServiceCommunication;
using CalsaTra.ServiceContracts.DeviceSecurityPosture.AppMessages;

namespace CalsaTra.Infra.DeviceSecurityPosture
{
    public class DspCheckAdapter : IDspCheck
    {
        private readonly IMessagingClient _appMessaging;

        public DspCheckAdapter(IMessagingClient appMessaging)
        {
            _appMessaging = appMessaging;
        }

        public Task ForceDspCurrentStatusCheck() =>
            _appMessaging.Command(new ForceDspCurrentStatusCheckCmd());
    }
}
