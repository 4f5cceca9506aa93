using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    [ExcludeFromCodeCoverage]
    public class SetAutoConnectGatewaySettingCmd : IAppCommand
    {
        /// <summary>
        /// The gateway Identifier; null clears the setting.
        /// </summary>
        public string GatewayId { get; set; }
    }
}
