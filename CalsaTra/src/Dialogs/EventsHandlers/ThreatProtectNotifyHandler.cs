/*
 * Handles each malware-found report by showing an OS notification with the warning logo icon. The
 * event's contents are never read, so every report shows the same title and message.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.ThreatProtection;
using CalsaTra.OsNotifications;
using CalsaTra.Resources;
using CalsaTra.Styles.LogoIcons;
using DalnoTro.Utils;

namespace CalsaTra.Dialogs.EventsHandlers
{
    /// <summary>
    /// Shows an OS notification each time the service reports a blocked threat.
    /// </summary>
    public class ThreatProtectNotifyHandler : IListen<ThreatProtectMalwareFoundEvent>
    {
        private readonly IOsNotifications _notifications;

        public ThreatProtectNotifyHandler(IOsNotifications notifications)
        {
            _notifications = notifications;
        }

        public Task Handle(ThreatProtectMalwareFoundEvent e)
        {
            // Title and message go in as lambdas rather than resolved strings, which leaves it to
            // Show to decide when to read them.
            return SyncTask.Run(() => _notifications.Show(
                () => Texts.NotificationThreatDetectedMessage,
                title: () => Texts.NotificationThreatDetectedTitle,
                customIconRelativePath: LogoIconsPaths.Warning));
        }
    }
}
