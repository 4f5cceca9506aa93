/*
 * Keeps the application's auto-start preference and mirrors it into the Windows registry. The
 * preference is stored as the presence of an IsAutoStartDisabled marker in the app context
 * repository, so when no marker is stored the preference counts as enabled. Init reads the marker,
 * publishes the state, then writes or removes the registry value. EnableAutoStart and
 * DisableAutoStart change the marker first, then publish, then update the registry.
 */
namespace CalsaTra.Infrastructure.AutoStart
{
    using System;
    using System.Threading.Tasks;
    using DalnoTro.Utils;
    using Microsoft.Win32;
    using CalsaTra.Common.Domain.Boot;
    using CalsaTra.Common.Domain.Log;
    using CalsaTra.Domain.AutoStart;
    using CalsaTra.Domain.Events;
    using CalsaTra.Domain.Exceptions;
    using CalsaTra.Domain.Repository;
    using CalsaTra.Domain.Settings.AutoStart;

    /// <summary>
    /// This marker carries no data; only whether an instance exists in the repository matters.
    /// </summary>
    public class IsAutoStartDisabled
    {
    }

    public partial class WinRegistryAutoStart : IAutoStart, IInitAsync
    {
        private readonly string _applicationName;

        private readonly string _executablePath;

        private readonly IEvents _events;

        private readonly ILog _log;

        private readonly string _runKey;

        private readonly IAppContextRepository _appContextRepository;

        public WinRegistryAutoStart(
            string runKey,
            string applicationName,
            string executablePath,
            IEvents events,
            ILog log,
            IAppContextRepository appContextRepository)
        {
            _runKey = runKey;
            _applicationName = applicationName;
            _executablePath = executablePath;
            _events = events;
            _log = log;
            _appContextRepository = appContextRepository;
        }

        public bool InitMustBeAwaitedBeforeAppStart => false;

        public async Task Init()
        {
            // A SettingAutoStartException raised anywhere in this block is swallowed, so Init
            // still completes. By then the enabled-state event has already been published, even if
            // the registry update failed.
            try
            {
                var isEnabled = !await _appContextRepository.Exists<IsAutoStartDisabled>();
                _events.PublishAndForget(new AutoStartEnabledChangedEvent(isEnabled));
                if (isEnabled)
                {
                    EnableInRegistry();
                }
                else
                {
                    DisableInRegistry();
                }
            }
            catch (SettingAutoStartException)
            {
            }
        }

        public async Task EnableAutoStart()
        {
            // Unlike Init, this method lets a registry failure reach the caller, after the stored
            // preference and the published event have already changed.
            await _appContextRepository.Delete<IsAutoStartDisabled>();
            _events.PublishAndForget(new AutoStartEnabledChangedEvent(true));
            EnableInRegistry();
        }

        public async Task DisableAutoStart()
        {
            await _appContextRepository.Overwrite(new IsAutoStartDisabled().ToOption());
            _events.PublishAndForget(new AutoStartEnabledChangedEvent(false));
            DisableInRegistry();
        }

        private void EnableInRegistry()
        {
            // The path is wrapped in double quotes, so a path containing spaces, such as
            // C:\Program Files\App\app.exe, is read as a single command.
            UpdateRegistryKey(key => { key.SetValue(_applicationName, $"\"{_executablePath}\""); });
        }

        private void DisableInRegistry()
        {
            UpdateRegistryKey(key =>
            {
                // RegistryKey.DeleteValue(string) throws when the value is absent, so checking
                // first lets disabling be repeated without error.
                if (key.GetValue(_applicationName) != null)
                {
                    key.DeleteValue(_applicationName);
                }
            });
        }
    }
}
