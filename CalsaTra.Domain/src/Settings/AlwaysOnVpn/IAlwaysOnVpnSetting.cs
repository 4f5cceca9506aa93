namespace CalsaTra.Domain.Settings.AlwaysOnVpn
{
    /// <summary>
    /// Write access to the always-on VPN setting.
    /// </summary>
    public interface IAlwaysOnVpnSetting : ISettingBase<bool>
    {
    }
}
