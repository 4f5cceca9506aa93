using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.Serialization;

namespace CalsaTra.ServiceContracts.Settings.ServiceMessages
{
    /// <summary>
    /// Tells the app the trusted networks have changed: the local list and the SSIDs set remotely.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AutoConnectTrustedNetworksChangedEvent : IServiceMessage
    {
        public SerializableOption<List<string>> NewValue { get; set; }
        public bool IsForced { get; set; }
        public List<string> RemoteWiFiSsids { get; set; }
    }
}
