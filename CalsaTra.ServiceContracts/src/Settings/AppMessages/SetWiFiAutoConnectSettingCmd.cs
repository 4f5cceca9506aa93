using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    /// <summary>
    /// Asks the service to turn the Wi-Fi auto-connect setting on or off.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SetWiFiAutoConnectSettingCmd : IAppCommand
    {
        public bool NewValue { get; set; }
    }
}
