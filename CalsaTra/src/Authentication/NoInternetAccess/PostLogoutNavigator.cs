/*
 * Decides where to navigate after logout. It caches whether the no-internet reminder feature flag
 * is on and whether always-on VPN currently blocks the internet, updating each from its own event.
 * On UserLoggedOutEvent it publishes GoToNoInternetCmd when both hold and GoToLoginCmd otherwise;
 * both start false, so a logout before any such event goes to login.
 */
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.FeatureFlags;
using CalsaTra.Domain2.AlwaysOnVpn.Events;
using CalsaTra.Domain2.FeatureFlags;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Shell;
using static DalnoTro.Utils.SyncTask;

namespace CalsaTra.Authentication.NoInternetAccess
{
    public class PostLogoutNavigator : IListen<FeatureFlagsChangedEvent>, IListen<AlwaysOnVpnStateEventBase>, IListen<UserLoggedOutEvent>
    {
        private readonly IEvents _events;

        private bool _isNoInternetReminderFeatureEnabled;
        private bool _isAlwaysOnVpnBlockingInternet;

        public PostLogoutNavigator(IEvents events)
        {
            _events = events;
        }

        public Task Handle(UserLoggedOutEvent e)
        {
            return Run(() => _events.PublishAndForget(
                _isNoInternetReminderFeatureEnabled && _isAlwaysOnVpnBlockingInternet
                    ? (object)new GoToNoInternetCmd()
                    : new GoToLoginCmd()
            ));
        }

        public Task Handle(FeatureFlagsChangedEvent e)
        {
            return Run(() => _isNoInternetReminderFeatureEnabled = e.Flags.Contains(FeatureFlag.NoInternetReminder));
        }

        public Task Handle(AlwaysOnVpnStateEventBase e)
        {
            // The temporary-off event never counts as blocking, even when its IsOn is true.
            return Run(() => _isAlwaysOnVpnBlockingInternet = e.IsOn && e is not AlwaysOnVpnTemporaryTurnedOffEvent);
        }
    }
}
