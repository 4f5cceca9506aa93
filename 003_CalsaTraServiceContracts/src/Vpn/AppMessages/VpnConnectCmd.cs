using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Vpn.AppMessages
{
    [ExcludeFromCodeCoverage]
    public class VpnConnectCmd : IAppCommand
    {
        /// <summary>
        /// The gateway Identifier.
        /// </summary>
        public string GatewayId { get; set; }
    }
}
