/*
 * Event listing the disabled VPN technologies, both as given and converted to protocol-setting
 * selection values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Settings.Protocol;

namespace CalsaTra.Domain.VpnProtocolDisabling
{
    public class DisabledVpnProtocolsChangedEvent
    {
        public IEnumerable<VpnTechnology> NewValue { get; }
        public IEnumerable<VpnProtocolSettingSelection> ConvertedToSettingEnum { get; }
        
        public DisabledVpnProtocolsChangedEvent(IEnumerable<VpnTechnology> newValue)
        {
            NewValue = newValue ?? throw new ArgumentNullException(nameof(newValue));
            // Converted once, in the constructor, into an array. A null input throws before any
            // conversion runs.
            ConvertedToSettingEnum = newValue.Select(t => t.ToVpnProtocolSettingSelection()).ToArray();
        }
    }
    
}
