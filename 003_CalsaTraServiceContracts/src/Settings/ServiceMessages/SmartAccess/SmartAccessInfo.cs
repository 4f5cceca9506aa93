using System.Diagnostics.CodeAnalysis;

namespace CalsaTra.ServiceContracts.Settings.ServiceMessages.SmartAccess
{
    [ExcludeFromCodeCoverage]
    public class SmartAccessInfo
    {
        public string SmartAccessName { get; set; }
        public string SmartAccessFqdn { get; set; }
    }
}
