namespace CalsaTra.Domain.Settings.LanAccess
{
    /// <summary>
    /// Write access to the LAN access setting.
    /// </summary>
    public interface ILanAccessSetting : ISettingBase<bool>
    {
    }
}
