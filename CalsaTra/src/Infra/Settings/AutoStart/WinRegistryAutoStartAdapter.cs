/*
 * Turns auto start on or off by writing or deleting a value named after the application under a
 * registry key in the current user hive. Both operations open the key for writing and run an
 * action on it, and they do nothing when the key is missing. Registry access errors are logged and
 * published as FailedToActualizeSettingEvent instead of being thrown.
 */
using System;
using Microsoft.Win32;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain2.Settings.AutoStart;
using CalsaTra.Common.Infra.Os;
using CalsaTra.Domain2.Settings.FailedActualization;

namespace CalsaTra.Infra.Settings.AutoStart
{
    public class WinRegistryAutoStartAdapter : AutoStartSettingActualizer.IAutoStartAdapter
    {
        private readonly string _runKey;
        private readonly string _applicationName;
        private readonly string _executablePath;
        private readonly ILog _log;
        private readonly IEvents _events;

        public WinRegistryAutoStartAdapter(string runKey, string applicationName, string executablePath, ILog log, IEvents events)
        {
            _runKey = runKey;
            _applicationName = applicationName;
            _executablePath = executablePath;
            _log = log;
            _events = events;
        }

        public void EnableAutoStart()
        {
            // Surrounding quotes are trimmed and then added back once, so both C:\App\a.exe and
            // "C:\App\a.exe" are stored as "C:\App\a.exe", and a path with spaces stays one quoted
            // path.
            UpdateRegistryKey(key => key.SetValue(_applicationName, $"\"{_executablePath.Trim('"')}\""));
        }

        public void DisableAutoStart() => UpdateRegistryKey(key =>
        {
            // RegistryKey.DeleteValue throws when the value does not exist, so disabling is
            // checked first and is a no-op when auto start is already off.
            if (key.GetValue(_applicationName) is not null)
            {
                key.DeleteValue(_applicationName);
            }
        });

        private void UpdateRegistryKey(Action<RegistryKey> action)
        {
            try
            {
                // The second argument opens the key writable; OpenSubKey returns null for a
                // missing key, and the action is then skipped.
                using var key = Registry.CurrentUser.OpenSubKey(_runKey, true);
                if (key is not null)
                {
                    action(key);
                }
            }
            catch (Exception e) when (RegistryHelper.IsRegistryAccessException(e))
            {
                // Only exceptions that RegistryHelper classifies as registry access errors are
                // handled here; any other exception propagates to the caller.
                _log.Warn($"Cannot write to registry: {e.Message}", e);
                _events.PublishAndForget(new FailedToActualizeSettingEvent(FailedToActualizeSettingEvent.FailedActionType.IsAutoStartEnabledSetting, e.ToString()));
            }
        }
    }
}
