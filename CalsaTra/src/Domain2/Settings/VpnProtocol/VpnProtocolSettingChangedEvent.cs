/*
 * Setting-change event whose value is the chosen VPN protocol selection, which may be absent and
 * may be forced.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain2.Settings.VpnProtocol;

public class VpnProtocolSettingChangedEvent : SettingChangedEventBase<VpnProtocolSettingSelection>
{
    public VpnProtocolSettingChangedEvent(Option<VpnProtocolSettingSelection> newValue, bool isForced) : base(newValue, isForced) { }
}
