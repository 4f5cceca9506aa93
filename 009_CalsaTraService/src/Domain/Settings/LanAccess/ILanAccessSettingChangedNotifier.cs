using System;

namespace CalsaTra.Service.Domain.Settings.LanAccess
{
    public interface ILanAccessSettingChangedNotifier
    {
        event EventHandler<LanAccessSettingData> SettingChanged;
    }
}
