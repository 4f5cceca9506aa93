using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    [ExcludeFromCodeCoverage]
    public class AddTrustedNetworkCmd : IAppCommand
    {
        public string Ssid { get; set; }
    }
}
