/*
 * Keeps the stored LAN access setting in step with change events. An event that carries a new
 * value is wrapped in fresh setting data and written through the base Overwrite, which stores it
 * and raises SettingChanged.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Settings.LanAccess;
using DalnoTro.Utils;

namespace CalsaTra.Service.Domain.Settings.LanAccess
{
    public class LanAccessSetting :
        SettingBase<LanAccessSettingData>,
        IListen<LanAccessSettingChangedEvent>,
        ILanAccessSettingChangedNotifier,
        ISettingChangedEventProducer<LanAccessSettingData>
    {
        public LanAccessSetting(Repository.IRepositoryWithDefaultKey repositoryWithDefaultKey)
            : base(repositoryWithDefaultKey)
        {
        }

        public Task Handle(LanAccessSettingChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                // A null new value means there is nothing to apply, so the stored setting stays as
                // it is.
                if (!e.NewValue.HasValue)
                {
                    return;
                }

                Overwrite(new LanAccessSettingData { IsEnabled = e.NewValue.Value });
            });
        }

        protected override LanAccessSettingData Default() => new LanAccessSettingData();
    }
}
