namespace CalsaTra.Domain.Settings.AutoStart
{
    public interface IIsAutoStartEnabledSetting : ISettingBase<bool>
    {
    }
}
