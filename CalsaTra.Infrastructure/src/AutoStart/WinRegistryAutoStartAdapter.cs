/*
 * Turns launching the application at sign-in on or off by writing or removing a value named after
 * the application, passing each change as an action on a RegistryKey to UpdateRegistryKey.
 */
using System;
using Microsoft.Win32;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Settings.AutoStart;

namespace CalsaTra.Infrastructure.AutoStart
{
    public partial class WinRegistryAutoStartAdapter : IsAutoStartEnabledSetting.IAutoStartAdapter
    {
        private readonly string _runKey;
        private readonly string _applicationName;
        private readonly string _executablePath;

        private readonly ILog _log;

        public WinRegistryAutoStartAdapter(string runKey, string applicationName, string executablePath, ILog log)
        {
            _runKey = runKey;
            _applicationName = applicationName;
            _executablePath = executablePath;
            _log = log;
        }

        public void EnableAutoStart()
        {
            // Any quotes around the path are trimmed before one pair is added, so a path with
            // spaces stays one command and an already quoted path is not double-quoted: "C:\My
            // App\a.exe" with or without quotes is stored as "\"C:\My App\a.exe\"".
            UpdateRegistryKey(key => { key.SetValue(_applicationName, $"\"{_executablePath.Trim('"')}\""); });
        }

        public void DisableAutoStart()
        {
            UpdateRegistryKey(key =>
            {
                // DeleteValue throws when the value is absent, so the check makes disabling an
                // already disabled auto start do nothing.
                if (key.GetValue(_applicationName) is not null)
                {
                    key.DeleteValue(_applicationName);
                }
            });
        }
    }
}
