using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    /// <summary>
    /// Asks the service to set the Smart Access DNS name.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SetSmartAccessDnsNameCmd : IAppCommand
    {
        public string NewValue { get; set; }
    }
}
