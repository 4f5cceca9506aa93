using System.Threading.Tasks;

namespace CalsaTra.Domain2.Settings.VpnProtocol
{
    /// <summary>
    /// Numbers differ from VpnTechnology (ValsaLia is 3 here and 2 there), so a plain cast
    /// between the two enums picks the wrong protocol.
    /// </summary>
    public enum VpnProtocolSettingSelection
    {
        Unknown = -1,
        Auto = 0,
        OpenVpnUdp = 1,
        OpenVpnTcp = 2,
        ValsaLia = 3
    }

    public enum ProtocolChangeConflict
    {
        None,
        CurrentlyConnected,
        NoProtocolOnCurrentlyConnected,
    }

    public interface IVpnProtocolSetting
    {
        /// <summary>
        /// Tells if currently user is connected and its going to conflict with selected setting.
        /// </summary>
        Task<ProtocolChangeConflict> GetConflict(VpnProtocolSettingSelection newVpnProtocolSetting);
        /// <summary>
        /// Takes the conflict value alongside the new selection.
        /// </summary>
        Task SetVpnProtocol(VpnProtocolSettingSelection newVpnProtocolSetting, ProtocolChangeConflict protocolChangeConflict);
    }
}
