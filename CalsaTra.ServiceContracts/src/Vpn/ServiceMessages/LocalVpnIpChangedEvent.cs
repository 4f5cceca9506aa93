using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Vpn.ServiceMessages
{
    /// <summary>
    /// Tells the app the local address of the VPN adapter has changed.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class LocalVpnIpChangedEvent : IServiceMessage
    {
        /// <summary>
        /// The address as text; null when there is none.
        /// </summary>
        public string LocalIp { get; set; }
    }
}
