namespace CalsaTra.Domain.Settings.WiFiAutoConnect
{
    public interface IIsWiFiAutoConnectEnabledSetting : ISettingBase<bool>
    {
    }
}
