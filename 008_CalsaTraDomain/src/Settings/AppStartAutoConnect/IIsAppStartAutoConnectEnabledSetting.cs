namespace CalsaTra.Domain.Settings.AppStartAutoConnect
{
    public interface IIsAppStartAutoConnectEnabledSetting : ISettingBase<bool>
    {
    }
}
