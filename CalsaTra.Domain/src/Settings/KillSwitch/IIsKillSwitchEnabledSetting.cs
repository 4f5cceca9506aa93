namespace CalsaTra.Domain.Settings.KillSwitch
{
    /// <summary>
    /// Write access to the kill switch setting.
    /// </summary>
    public interface IIsKillSwitchEnabledSetting : ISettingBase<bool>
    {
    }
}
