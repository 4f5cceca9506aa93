/*
 * Carries the disabled VPN technologies, each mapped to a setting selection once, at construction.
 */
using System.Collections.Generic;
using System.Linq;
using CalsaTra.Domain2.Vpn.Models;

namespace CalsaTra.Domain2.Settings.VpnProtocol;

public class DisabledVpnProtocolsChangedEvent
{
    public IEnumerable<VpnProtocolSettingSelection> ConvertedToSettingEnum { get; }

    public DisabledVpnProtocolsChangedEvent(IEnumerable<VpnTechnology> newValue)
    {
        // ToArray materialises the mapping once, so later reads don't rerun it.
        ConvertedToSettingEnum = newValue.Select(t => t.ToVpnProtocolSettingSelection()).ToArray();
    }
}
