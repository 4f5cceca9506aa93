using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    /// <summary>
    /// Asks the service to add a Wi-Fi network, by SSID, to the trusted networks.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AddTrustedNetworkCmd : IAppCommand
    {
        public string Ssid { get; set; }
    }
}
