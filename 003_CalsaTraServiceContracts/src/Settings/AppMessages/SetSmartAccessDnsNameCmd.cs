using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    [ExcludeFromCodeCoverage]
    public class SetSmartAccessDnsNameCmd : IAppCommand
    {
        public string NewValue { get; set; }
    }
}
