using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain2.Settings.Acknowledgement;

namespace CalsaTra.Dialogs.EventsHandlers
{
    /// <summary>
    /// Shows the organisation's forced setting changes the user has not seen yet and acknowledges
    /// them to the service once the dialog is closed.
    /// </summary>
    public class NotAcknowledgedForceableSettingsChangedHandler : IListen<NotAcknowledgedForceableSettingsChangedEvent>
    {
        private readonly IDialogs _dialogs;
        private readonly ISettingsAcknowledgement _settingsAcknowledgement;
        private readonly IEvents _events;
        private readonly ILog _log;
        private readonly IAnalytics _analytics;

        public NotAcknowledgedForceableSettingsChangedHandler(
            IDialogs dialogs,
            ISettingsAcknowledgement settingsAcknowledgement,
            IEvents events,
            ILog log,
            IAnalytics analytics)
        {
            _dialogs = dialogs;
            _settingsAcknowledgement = settingsAcknowledgement;
            _events = events;
            _log = log;
            _analytics = analytics;
        }

        public async Task Handle(NotAcknowledgedForceableSettingsChangedEvent e)
        {
            // The service answers each acknowledgement with the list still unconfirmed, often empty.
            if (!e.NotAcknowledgedEvents.Any())
            {
                return;
            }

            await _dialogs.Show(new NotAcknowledgedOrganizationSettingsChangeDialogViewModel(e.NotAcknowledgedEvents, _events, _log, _analytics));
            await _settingsAcknowledgement.Acknowledge(e.NotAcknowledgedEvents);
        }
    }
}
