using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.Serialization;

namespace CalsaTra.ServiceContracts.Settings.ServiceMessages
{
    /// <summary>
    /// Tells the app the kill switch setting has changed and whether it is forced.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class IsKillSwitchEnabledChangedEvent : IServiceMessage
    {
        public SerializableOption<bool> NewValue { get; set; }
        public bool IsForced { get; set; }
    }
}
