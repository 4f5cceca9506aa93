namespace CalsaTra.Domain.Settings.VpnNotifications
{
    public interface IAreVpnNotificationsEnabledSetting : ISettingBase<bool>
    {
    }
}
