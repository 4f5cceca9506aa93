using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Vpn.AppMessages
{
    /// <summary>
    /// Asks the service to connect the VPN to the given gateway.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class VpnConnectCmd : IAppCommand
    {
        /// <summary>
        /// The gateway Identifier.
        /// </summary>
        public string GatewayId { get; set; }
    }
}
