/*
 * Tracks which forced setting values have been acknowledged, keeps that history in the user
 * repository, and publishes the current set of unacknowledged setting-change events. History
 * loading starts on UserRepositoryReadyEvent, and until then, or after logout, both Acknowledge
 * and change handling return without doing anything. Each change event is stored as the latest for
 * its type and compared with the acknowledged value. Acknowledge updates the stored values,
 * re-evaluates each entry against the latest event, publishes the list and overwrites the saved
 * history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Settings.AutoConnectToGateway;
using CalsaTra.Domain.Settings.ThreatProtection;
using CalsaTra.Domain.User.Events;
using static CalsaTra.Common.Domain.Events.EventsExtensions;

namespace CalsaTra.Domain.Settings.Acknowledgement
{
    public class ForceableSettingsAcknowledgement : ISettingsAcknowledgement, IListen<IForceableSettingChangedEvent>,
        IListen<UserRepositoryReadyEvent>, IListen<UserLoggedOutEvent>
    {
        private readonly IEvents _events;
        private readonly IUserSettingsAndCacheRepository _userRepository;

        /// <summary>
        /// Null means history is not loaded, so acknowledgements and change events are ignored;
        /// otherwise both handlers await it before touching the dictionaries.
        /// </summary>
        private Task _loadingFromRepoTask;

        //Not acknowledged events, but that are "up-to-date" i.e. nothing else were raised after them. Unmodifiable
        private readonly Dictionary<Type, IForceableSettingChangedEvent> _notAcknowledged = new();

        /// <summary>
        /// Keyed by the event type's full name, so it matches the saved history; it holds a value
        /// only for settings acknowledged while forced.
        /// </summary>
        private readonly Dictionary<string, object> _acknowledged = new();
        /// <summary>
        /// Most recent change event per concrete type; Acknowledge uses it to re-evaluate against
        /// current state rather than the acknowledged event.
        /// </summary>
        private readonly Dictionary<Type, IForceableSettingChangedEvent> _latestReceived = new();

        public ForceableSettingsAcknowledgement(IEvents events, IUserSettingsAndCacheRepository userRepository)
        {
            _events = events;
            _userRepository = userRepository;
        }

        public async Task Acknowledge(IEnumerable<IForceableSettingChangedEvent> acknowledged)
        {
            if (_loadingFromRepoTask == null)
            {
                return;
            }

            await _loadingFromRepoTask;

            foreach (var forceableSetting in acknowledged)
            {
                // An acknowledgement for a type never seen through Handle is rejected with an
                // exception.
                if (!_latestReceived.TryGetValue(forceableSetting.GetType(), out var latest))
                {
                    throw new InvalidOperationException("Acknowledgement received for " +
                                                        forceableSetting.GetType().FullName +
                                                        " before change event was handled.");
                }

                var name = forceableSetting.GetType().FullName;

                // Acknowledging an unforced setting drops the stored value, so forcing it again
                // later shows up as unacknowledged.
                if (forceableSetting.IsForced)
                {
                    _acknowledged[name] = forceableSetting.NonGenericNewValue;
                }
                else
                {
                    _acknowledged.Remove(name);
                }

                // Passing the latest event means that if a newer value arrived after the
                // acknowledged one, the setting stays unacknowledged.
                UpdateNotAcknowledgedList(latest);
            }

            // Published after every batch, even when the list did not change.
            _events.PublishAndForget(new NotAcknowledgedForceableSettingsChangedEvent(_notAcknowledged.Values));
            await SaveHistoryToDb(_acknowledged);
        }

        public Task Handle(UserRepositoryReadyEvent e)
        {
            return _loadingFromRepoTask = LoadHistoryFromRepo();
        }

        public Task Handle(UserLoggedOutEvent a)
        {
            return SyncTask.Run(() =>
            {
                _acknowledged.Clear();
                _notAcknowledged.Clear();
                _latestReceived.Clear();
                // Clearing the task makes later events no-ops until the repository is ready again.
                _loadingFromRepoTask = null;
            });
        }

        public async Task Handle(IForceableSettingChangedEvent e)
        {
            if (_loadingFromRepoTask == null)
            {
                return;
            }

            await _loadingFromRepoTask;
            _latestReceived[e.GetType()] = e;

            if (UpdateNotAcknowledgedList(e))
            {
                _events.PublishAndForget(new NotAcknowledgedForceableSettingsChangedEvent(_notAcknowledged.Values));
            }
        }

        /// <summary>
        /// Returns true when the list changed in a way worth publishing. For example, if the event
        /// is forced with value false and true was acknowledged, it is listed; if the event is
        /// unforced and an acknowledgement still exists, it is also listed.
        /// </summary>
        private bool UpdateNotAcknowledgedList(IForceableSettingChangedEvent e)
        {
            var hasAcknowledged = _acknowledged.TryGetValue(e.GetType().FullName, out var acknowledgedValue);

            if ((hasAcknowledged != e.IsForced || e.IsForced && !Equals(e.NonGenericNewValue, acknowledgedValue)) &&
                !EventSpecificAckSkippingExists(acknowledgedValue, e))
            {
                // An identical entry already present means nothing new to publish, though the
                // newer event instance replaces it.
                var publish = !NotAcknowledgedListContainsSame(e);

                _notAcknowledged[e.GetType()] = e;

                return publish;
            }

            // Remove returns true only when an entry existed, so a publish happens only when the
            // list shrank.
            return _notAcknowledged.Remove(e.GetType());
        }

        /// <summary>
        /// A ThreatProtect event with value false and no acknowledged value, or any
        /// AutoConnectToGateway event, is never listed as unacknowledged.
        /// </summary>
        private bool EventSpecificAckSkippingExists(object acknowledgedValue, IForceableSettingChangedEvent newEvent)
        {
            switch (newEvent)
            {
                case ThreatProtectSettingChangedEvent
                {
                    NonGenericNewValue: false
                } when acknowledgedValue == null:
                case AutoConnectToGatewayChangedEvent:
                    return true;
            }

            return false;
        }

        private async Task LoadHistoryFromRepo()
        {
            (await _userRepository
                    .Get<List<SavedAcknowledgement>>())
                .IfNull(new List<SavedAcknowledgement>()).Apply(h =>
                {
                    // Entries are added or overwritten by event name; the dictionary is not
                    // cleared here, which logout does.
                    _acknowledged[h.ForceableSettingChangedEventName] = h.AcknowledgedValue;
                });
        }

        private async Task SaveHistoryToDb(Dictionary<string, object> acknowledged)
        {
            // The whole acknowledged dictionary replaces the stored list each time.
            await _userRepository.Overwrite(acknowledged.Select(a => new SavedAcknowledgement()
            {
                ForceableSettingChangedEventName = a.Key,
                AcknowledgedValue = a.Value
            }).ToList().ToOption());
        }

        private bool NotAcknowledgedListContainsSame(IForceableSettingChangedEvent newEvent)
        {
            // Same type, same forced flag and an equal value count as the same entry.
            return _notAcknowledged.TryGetValue(newEvent.GetType(), out var saved) &&
                   saved.IsForced == newEvent.IsForced && Equals(saved.NonGenericNewValue, newEvent.NonGenericNewValue);
        }
    }
}
