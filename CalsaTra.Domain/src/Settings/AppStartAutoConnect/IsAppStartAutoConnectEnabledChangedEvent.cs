/*
 * Event carrying a new app-start auto-connect value as an Option, plus whether it was forced and
 * fetched online.
 */
using DalnoTro.Utils;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.Settings.AppStartAutoConnect
{
    public class IsAppStartAutoConnectEnabledChangedEvent : ForceableSettingChangedEvent<bool>
    {
        public IsAppStartAutoConnectEnabledChangedEvent(Option<bool> newValue, bool isForced, bool isFetchedOnline) :
            base(newValue, isForced, isFetchedOnline)
        {
        }
    }
}
