using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.Vpn.ServiceMessages;

namespace CalsaTra.ServiceContracts.Settings.ServiceMessages
{
    /// <summary>
    /// Tells the app which VPN protocols are now disabled.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DisabledVpnProtocolsChangedEvent : IServiceMessage
    {
        public IEnumerable<VpnTechnology> NewValue { get; set; }
    }
}
