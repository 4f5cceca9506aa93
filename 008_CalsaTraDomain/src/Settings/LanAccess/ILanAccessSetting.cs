namespace CalsaTra.Domain.Settings.LanAccess
{
    public interface ILanAccessSetting : ISettingBase<bool>
    {
    }
}
