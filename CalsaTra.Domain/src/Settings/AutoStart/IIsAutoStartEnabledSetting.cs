namespace CalsaTra.Domain.Settings.AutoStart
{
    /// <summary>
    /// Write access to the auto-start setting.
    /// </summary>
    public interface IIsAutoStartEnabledSetting : ISettingBase<bool>
    {
    }
}
