using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    /// <summary>
    /// Asks the service to set or clear the gateway used for auto-connect.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SetAutoConnectGatewaySettingCmd : IAppCommand
    {
        /// <summary>
        /// The gateway Identifier; null clears the setting.
        /// </summary>
        public string GatewayId { get; set; }
    }
}
