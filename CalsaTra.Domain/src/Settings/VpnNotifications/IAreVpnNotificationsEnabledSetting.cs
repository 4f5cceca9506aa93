namespace CalsaTra.Domain.Settings.VpnNotifications
{
    /// <summary>
    /// Write access to the VPN notifications setting.
    /// </summary>
    public interface IAreVpnNotificationsEnabledSetting : ISettingBase<bool>
    {
    }
}
