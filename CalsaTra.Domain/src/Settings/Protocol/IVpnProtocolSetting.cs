using System.Threading.Tasks;

namespace CalsaTra.Domain.Settings.Protocol
{
    /// <summary>
    /// Changes the selected VPN protocol, given how the change affects the current connection.
    /// </summary>
    public interface IVpnProtocolSetting
    {
        /// <summary>
        /// Tells whether the user is connected now and how the new selection would affect that.
        /// </summary>
        ProtocolChangeConflict GetConflict(VpnProtocolSettingSelection newVpnProtocolSetting);

        Task SetVpnProtocol(VpnProtocolSettingSelection newVpnProtocolSetting,
            ProtocolChangeConflict protocolChangeConflict, bool isForcedLocally = false);

        Task RemoveForcedLocallyFlag();
    }
}
