/*
 * Change event for the selected VPN protocol; unless a caller passes true, it is not marked as
 * forced.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.Protocol
{
    public class VpnProtocolSettingChangedEvent : SettingChangedEventBase<VpnProtocolSettingSelection>
    {
        public VpnProtocolSettingChangedEvent(Option<VpnProtocolSettingSelection> newValue, bool isForced = false) :
            base(newValue, isForced)
        {
        }
    }
}
