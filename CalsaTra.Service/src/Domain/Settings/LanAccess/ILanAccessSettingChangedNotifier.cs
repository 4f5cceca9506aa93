/*
 * Declares the setting-changed event producer for LAN access setting data.
 */
namespace CalsaTra.Service.Domain.Settings.LanAccess
{
    public interface ILanAccessSettingChangedNotifier : ISettingChangedEventProducer<LanAccessSettingData>
    {
    }
}
