using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Gateways;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.Serialization;

namespace CalsaTra.ServiceContracts.Settings.ServiceMessages
{
    /// <summary>
    /// Tells the app the auto-connect gateway has changed and whether it is forced.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AutoConnectToGatewayChangedEvent : IServiceMessage
    {
        /// <summary>
        /// Outer None: no value was given; Some(None): the gateway was cleared.
        /// </summary>
        public SerializableOption<SerializableOption<Gateway>> NewValue { get; set; }
        public bool IsForced { get; set; }
    }
}
