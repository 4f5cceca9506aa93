using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.Vpn.ServiceMessages;

namespace CalsaTra.ServiceContracts.VpnStatus.ServiceMessages
{
    [ExcludeFromCodeCoverage]
    public class VpnStateNotifyEvent : IServiceMessage
    {
        public VpnStateChangedEvent VpnStateChangedEvent { get; set; }
    }
}
