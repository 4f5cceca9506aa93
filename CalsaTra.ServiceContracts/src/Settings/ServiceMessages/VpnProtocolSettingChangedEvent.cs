using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.Serialization;

namespace CalsaTra.ServiceContracts.Settings.ServiceMessages
{
    /// <summary>
    /// Tells the app the VPN protocol setting has changed and whether it is forced.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class VpnProtocolSettingChangedEvent : IServiceMessage
    {
        public SerializableOption<VpnProtocolSettingSelection> NewValue { get; set; }
        public bool IsForced { get; set; }
    }
}
