using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.Serialization;

namespace CalsaTra.ServiceContracts.Settings.ServiceMessages.SmartAccess
{
    /// <summary>
    /// Tells the app the Smart Access DNS name has changed and whether it is forced.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SmartAccessDnsNameChangedEvent : IServiceMessage
    {
        public SerializableOption<SmartAccessInfo> NewValue { get; set; }
        public bool IsForced { get; set; }
    }
}
