using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Vpn.ServiceMessages
{
    [ExcludeFromCodeCoverage]
    public class LocalVpnIpChangedEvent : IServiceMessage
    {
        /// <summary>
        /// The address as text; null when there is none.
        /// </summary>
        public string LocalIp { get; set; }
    }
}
