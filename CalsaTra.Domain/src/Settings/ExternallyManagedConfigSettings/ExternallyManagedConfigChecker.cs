/*
 * Polls an external config source while a user is logged in and applies each entry it reads to the
 * handler registered for that key. Logging in schedules a check with no delay. Each check then
 * schedules the next one after CheckInterval for as long as the login flag stays set. Logging out
 * clears the flag and stops the timer. When a read returns a value, a check first clears the
 * forced flags on every handler, then applies the entries, then deletes the source if the user is
 * still logged in.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.Timer;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using DalnoTro.Utils;
using TimeSpan = System.TimeSpan;

namespace CalsaTra.Domain.Settings.ExternallyManagedConfigSettings
{
    public class ExternallyManagedConfigChecker :
        IListen<UserLoggedInEvent>,
        IListen<UserLoggedOutEvent>
    {
        private readonly ITimer _timer;
        private readonly IExternallyManagedConfig _externallyManagedConfig;
        private readonly ReadOnlyDictionary<string, IExternalSettingHandler> _settingsHandlers;
        private readonly ILog _log;
        private readonly Options _options;
        /// <summary>
        /// Set by the login and logout handlers and read by Check after each await, so a logout
        /// during a check stops both the delete and the rescheduling.
        /// </summary>
        private bool _IsUserLoggedIn;

        public ExternallyManagedConfigChecker(
            ITimer timer,
            IExternallyManagedConfig externallyManagedConfig,
            IEnumerable<IExternalSettingHandler> settingsHandlers,
            ILog log,
            Options options)
        {
            _timer = timer;
            _externallyManagedConfig = externallyManagedConfig;
            // Handlers are looked up by SettingKey; ToDictionary throws ArgumentException if two
            // handlers report the same key, so duplicates fail at construction.
            _settingsHandlers = new ReadOnlyDictionary<string, IExternalSettingHandler>(
                settingsHandlers.ToDictionary(x => x.SettingKey));
            _log = log;
            _options = options;
        }

        public class Options
        {
            public Options(TimeSpan checkInterval)
            {
                CheckInterval = checkInterval;
            }

            public TimeSpan CheckInterval { get; }
        }

        public Task Handle(UserLoggedInEvent e)
        {
            return SyncTask.Run(() =>
            {
                _IsUserLoggedIn = true;
                // Only the first check is scheduled here; every later one is chained from the
                // finally block of Check.
                _timer.ScheduleOnce(TimeSpan.Zero, Check);
            });
        }

        public Task Handle(UserLoggedOutEvent e)
        {
            return SyncTask.Run(() =>
            {
                _IsUserLoggedIn = false;
                _timer.Stop();
            });
        }

        private async Task Check()
        {
            try
            {
                var result = await _externallyManagedConfig.Read();

                if (result.HasValue)
                {
                    // Every handler's forced flag is removed before any entry is applied, so a
                    // flag from an earlier read holds only if the new read sets it again.
                    await ClearAllOldForcedFlags();
                    await UpdateSettings(result);

                    if (_IsUserLoggedIn)
                    {
                        // If the user logged out during the check, the config is kept so it can be
                        // read again in the next session.
                        await _externallyManagedConfig.Delete();
                    }
                }
            }
            catch (Exception e)
            {
                // An exception in read, apply or delete is logged and not rethrown; any entries
                // after a failing Apply are skipped for this round.
                _log.Warn("Got exception while setting externally managed config setting.", e);
            }
            finally
            {
                // Rescheduling sits in finally so a failed read does not end polling.
                if (_IsUserLoggedIn)
                {
                    _timer.ScheduleOnce(_options.CheckInterval, Check);
                }
            }
        }

        private async Task ClearAllOldForcedFlags()
        {
            foreach (var settingHandler in _settingsHandlers.Values)
            {
                await settingHandler.RemoveForcedLocallyFlag();
            }
        }

        private async Task UpdateSettings(Option<IEnumerable<(string, string, bool)>> result)
        {
            // Each entry is a key, a value string and a forced flag; keys with no matching handler
            // are logged and skipped.
            foreach (var (key, value, forcedLocally) in result.Value)
            {
                if (_settingsHandlers.ContainsKey(key))
                {
                    _log.Info($"Setting {key} from config with value string: {value}.");
                    await _settingsHandlers[key].Apply(value, forcedLocally);
                }
                else
                {
                    _log.Info($"Found unsupported value in an external settings config: Key='{key}', Value='{value}'.");
                }
            }
        }
    }
}
