using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.Serialization;

namespace CalsaTra.ServiceContracts.Settings.ServiceMessages
{
    /// <summary>
    /// Tells the app the current Wi-Fi network has changed and whether it is trusted.
    /// </summary>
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
