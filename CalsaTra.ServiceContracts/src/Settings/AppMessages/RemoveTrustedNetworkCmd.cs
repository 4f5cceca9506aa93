using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    /// <summary>
    /// Asks the service to remove a Wi-Fi network, by SSID, from the trusted networks.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class RemoveTrustedNetworkCmd : IAppCommand
    {
        public string Ssid { get; set; }
    }
}
