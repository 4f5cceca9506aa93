using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.Serialization;

namespace CalsaTra.ServiceContracts.Settings.ServiceMessages
{
    [ExcludeFromCodeCoverage]
    public class WiFiChangedEvent : IServiceMessage
    {
        /// <summary>
        /// The SSID of the current Wi-Fi; None when not on Wi-Fi.
        /// </summary>
        public SerializableOption<string> NewValue { get; set; }
        public bool IsTrusted { get; set; }
    }
}
