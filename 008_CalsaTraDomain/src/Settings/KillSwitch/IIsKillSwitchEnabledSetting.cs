namespace CalsaTra.Domain.Settings.KillSwitch
{
    public interface IIsKillSwitchEnabledSetting : ISettingBase<bool>
    {
    }
}
