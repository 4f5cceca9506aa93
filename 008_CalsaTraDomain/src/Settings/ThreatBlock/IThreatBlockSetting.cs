namespace CalsaTra.Domain.Settings.ThreatBlock
{
    public interface IThreatBlockSetting : ISettingBase<bool>
    {
    }
}
