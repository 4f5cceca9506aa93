using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.Vpn.ServiceMessages;

namespace CalsaTra.ServiceContracts.Settings.ServiceMessages
{
    [ExcludeFromCodeCoverage]
    public class DisabledVpnProtocolsChangedEvent : IServiceMessage
    {
        public IEnumerable<VpnTechnology> NewValue { get; set; }
    }
}
