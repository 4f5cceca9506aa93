namespace CalsaTra.Domain.Settings.ThreatBlock
{
    /// <summary>
    /// Write access to the threat blocking setting.
    /// </summary>
    public interface IThreatBlockSetting : ISettingBase<bool>
    {
    }
}
