namespace CalsaTra.Domain.Settings.AlwaysOnVpn
{
    public interface IAlwaysOnVpnSetting : ISettingBase<bool>
    {
    }
}
