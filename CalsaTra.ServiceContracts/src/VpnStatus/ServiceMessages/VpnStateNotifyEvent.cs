using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.Vpn.ServiceMessages;

namespace CalsaTra.ServiceContracts.VpnStatus.ServiceMessages
{
    /// <summary>
    /// Tells the app about a VPN state change to notify the user of.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class VpnStateNotifyEvent : IServiceMessage
    {
        public VpnStateChangedEvent VpnStateChangedEvent { get; set; }
    }
}
