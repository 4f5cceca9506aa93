namespace CalsaTra.Domain.Settings.WiFiAutoConnect
{
    /// <summary>
    /// Write access to the Wi-Fi auto-connect setting.
    /// </summary>
    public interface IIsWiFiAutoConnectEnabledSetting : ISettingBase<bool>
    {
    }
}
