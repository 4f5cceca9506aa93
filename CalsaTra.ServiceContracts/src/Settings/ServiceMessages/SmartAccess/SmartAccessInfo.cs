using System.Diagnostics.CodeAnalysis;

namespace CalsaTra.ServiceContracts.Settings.ServiceMessages.SmartAccess
{
    /// <summary>
    /// The Smart Access name and its fully qualified domain name.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SmartAccessInfo
    {
        public string SmartAccessName { get; set; }
        public string SmartAccessFqdn { get; set; }
    }
}
