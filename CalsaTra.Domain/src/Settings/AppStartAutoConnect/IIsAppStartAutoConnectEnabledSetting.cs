namespace CalsaTra.Domain.Settings.AppStartAutoConnect
{
    /// <summary>
    /// Write access to the connect-on-launch setting.
    /// </summary>
    public interface IIsAppStartAutoConnectEnabledSetting : ISettingBase<bool>
    {
    }
}
