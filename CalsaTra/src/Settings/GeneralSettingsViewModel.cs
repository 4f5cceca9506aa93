/*
 * Shows the general settings screen. Each domain setting is mirrored into bindable enabled and
 * editable properties, and these change only when the matching change event arrives. The toggle
 * methods never set those properties themselves; they write the negated current value back to the
 * setting service and wait for the event. A PropertyChanged handler recomputes HasForcedSettings
 * after every property change. Init loads the language list and current culture before app start,
 * and changing SelectedLanguage queues a restart dialog on the main thread. Update status text
 * comes from update events, and ShowUpdateDialog asks the updates service to raise its last
 * availability event again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Dialogs;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain2.AppVersioning;
using CalsaTra.Domain2.Settings.AlwaysOnVpn;
using CalsaTra.Domain2.Settings.AutoStart;
using CalsaTra.Domain2.Settings.KillSwitch;
using CalsaTra.Domain2.Settings.LanAccess;
using CalsaTra.Domain2.Settings.ThreatBlock;
using CalsaTra.Domain2.Settings.ThreatProtect;
using CalsaTra.Domain2.Settings.VpnNotifications;
using CalsaTra.Domain2.Updates;
using CalsaTra.Domain2.VpnStatus;
using CalsaTra.Localization;
using CalsaTra.Resources;

namespace CalsaTra.Settings
{
    public class GeneralSettingsViewModel : SettingsScreen, IInitAsync, IListen<UpdateAvailableEventBase>, IListen<NoUpdatesEvent>,
        IListen<UpdatesUserRemoteSettingChangedEvent>, IListen<IsKillSwitchEnabledChangedEvent>,
        IListen<ThreatBlockSettingChangedEvent>, IListen<ThreatProtectSettingChangedEvent>, IListen<LanAccessSettingChangedEvent>,
        IListen<AreVpnNotificationsEnabledChangedEvent>, IListen<AlwaysOnVpnEnabledChangedEvent>, IListen<AppSupportabilityInfoChangedEvent>,
        IListen<AutoStartEnabledChangedEvent>
    {
        readonly IIsAutoStartEnabledSetting _autoStartSetting;
        readonly IDialogs _dialogs;
        readonly IIsKillSwitchEnabledSetting _isKillSwitchEnabledSetting;
        readonly IAreVpnNotificationsEnabledSetting _areVpnNotificationsEnabledSetting;
        readonly IAlwaysOnVpnSetting _alwaysOnVpnSetting;
        readonly ILanAccessSetting _lanAccessSetting;
        readonly IThreatBlockSetting _threatBlockSetting;
        readonly ICurrentConnection _currentConnection;
        readonly ICulture _culture;
        readonly IMainThread _mainThread;
        readonly IUpdates _updates;

        string _updateState;
        bool _isOsAutoStartEnabled;
        bool _isOsAutoStartEditable;
        bool _isExpiringVersion;
        bool _isThreatBlockEditable;
        bool _isThreatBlockEnabled;
        bool _isThreatProtectEnabled;
        bool _isLanAccessEnabled;
        bool _isLanAccessEditable;
        bool _isAutoUpdateEnabled;
        bool _isKillSwitchEnabled;
        bool _isKillSwitchEditable;
        bool _isAlwaysOnVpnEnabled;
        bool _isAlwaysOnVpnEditable;
        bool _areVpnNotificationsEnabled;
        bool _areVpnNotificationsEditable;
        bool _hasForcedSettings;

        public GeneralSettingsViewModel(IEvents events,
            IIsAutoStartEnabledSetting autoStartSetting,
            IDialogs dialogs,
            IIsKillSwitchEnabledSetting isKillSwitchEnabledSettingSetting,
            IAreVpnNotificationsEnabledSetting areVpnNotificationsEnabledSetting,
            IAlwaysOnVpnSetting alwaysOnVpnSetting,
            ILanAccessSetting lanAccessSetting,
            IThreatBlockSetting threatBlockSetting,
            ILog log,
            IAnalytics analytics,
            ICurrentConnection currentConnection,
            ICulture culture,
            IMainThread mainThread,
            Version version,
            IUpdates updates) : base(events, log, analytics)
        {
            DisplayName = Texts.GeneralSettingsTitle;

            _autoStartSetting = autoStartSetting;
            _dialogs = dialogs;
            _isKillSwitchEnabledSetting = isKillSwitchEnabledSettingSetting;
            _areVpnNotificationsEnabledSetting = areVpnNotificationsEnabledSetting;
            _alwaysOnVpnSetting = alwaysOnVpnSetting;
            _lanAccessSetting = lanAccessSetting;
            _threatBlockSetting = threatBlockSetting;
            _currentConnection = currentConnection;
            _culture = culture;
            _mainThread = mainThread;
            _updates = updates;

            // Each null-conditional access yields null, which formats as an empty string, so a
            // null version prints "..". Version 5.2.1 gives "5.2.1" to the AppCurrentVersion
            // format.
            CurrentVersion = string.Format(Texts.AppCurrentVersion, $"{version?.Major}.{version?.Minor}.{version?.Build}");
            // Initial text only; update events later replace it with the new-version text or with
            // null.
            UpdateState = Texts.AppUpToDate;

            // Any locked setting, or ThreatProtect being enabled, counts as forced. For example, a
            // forced ThreatBlock (editable false) yields true even when all others are editable.
            // The editable fields start false, so any change raised before their events arrive
            // also yields true.
            PropertyChanged += (_, _) =>
            {
                HasForcedSettings = !IsThreatBlockEditable || !IsAlwaysOnVpnEditable || IsThreatProtectEnabled ||
                                    !IsLanAccessEditable || !IsOsAutoStartEditable || !IsKillSwitchEditable;
            };
        }

        /// <summary>
        /// Null after a NoUpdatesEvent, otherwise formatted update text.
        /// </summary>
        public string UpdateState
        {
            get => _updateState;
            private set => Set(ref _updateState, value);
        }

        public string CurrentVersion { get; }

        public bool IsOsAutoStartEnabled
        {
            get => _isOsAutoStartEnabled;
            private set => Set(ref _isOsAutoStartEnabled, value);
        }

        public bool IsOsAutoStartEditable
        {
            get => _isOsAutoStartEditable;
            private set => Set(ref _isOsAutoStartEditable, value);
        }

        public bool IsExpiringVersion
        {
            get => _isExpiringVersion;
            private set => Set(ref _isExpiringVersion, value);
        }

        public bool IsThreatBlockEditable
        {
            get => _isThreatBlockEditable;
            private set => Set(ref _isThreatBlockEditable, value);
        }

        public bool IsThreatBlockEnabled
        {
            get => _isThreatBlockEnabled;
            private set => Set(ref _isThreatBlockEnabled, value);
        }

        public bool IsThreatProtectEnabled
        {
            get => _isThreatProtectEnabled;
            private set => Set(ref _isThreatProtectEnabled, value);
        }

        public bool IsLanAccessEnabled
        {
            get => _isLanAccessEnabled;
            private set => Set(ref _isLanAccessEnabled, value);
        }

        public bool IsLanAccessEditable
        {
            get => _isLanAccessEditable;
            private set => Set(ref _isLanAccessEditable, value);
        }

        public bool IsAutoUpdateEnabled
        {
            get => _isAutoUpdateEnabled;
            private set => Set(ref _isAutoUpdateEnabled, value);
        }

        public bool IsKillSwitchEnabled
        {
            get => _isKillSwitchEnabled;
            private set => Set(ref _isKillSwitchEnabled, value);
        }

        public bool IsKillSwitchEditable
        {
            get => _isKillSwitchEditable;
            private set => Set(ref _isKillSwitchEditable, value);
        }

        public bool IsAlwaysOnVpnEnabled
        {
            get => _isAlwaysOnVpnEnabled;
            private set => Set(ref _isAlwaysOnVpnEnabled, value);
        }

        public bool IsAlwaysOnVpnEditable
        {
            get => _isAlwaysOnVpnEditable;
            private set => Set(ref _isAlwaysOnVpnEditable, value);
        }

        public bool AreVpnNotificationsEnabled
        {
            get => _areVpnNotificationsEnabled;
            private set => Set(ref _areVpnNotificationsEnabled, value);
        }

        public bool AreVpnNotificationsEditable
        {
            get => _areVpnNotificationsEditable;
            private set => Set(ref _areVpnNotificationsEditable, value);
        }

        /// <summary>
        /// Written only by the PropertyChanged handler set up in the constructor.
        /// </summary>
        public bool HasForcedSettings
        {
            get => _hasForcedSettings;
            private set => Set(ref _hasForcedSettings, value);
        }

        /// <summary>
        /// Filled by Init and null until then.
        /// </summary>
        List<CultureInfo> _languages;

        /// <summary>
        /// Returns the list itself and raises no change notification, so bindings see whatever Init
        /// loaded.
        /// </summary>
        public List<CultureInfo> Languages => _languages;

        CultureInfo _selectedLanguage;

        /// <summary>
        /// A new culture is stored at once. A dialog queued on the main thread then offers Restart,
        /// which applies the culture, or Do later, which puts the previously held culture back into
        /// the backing field.
        /// </summary>
        public CultureInfo SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                // Captured before Set overwrites the field, so Do later can revert to it.
                var oldValue = _selectedLanguage;
                // The dialog is queued only when Set returns true.
                if (Set(ref _selectedLanguage, value))
                {
                    // Queuing lets the setter return before the dialog appears.
                    _mainThread.ScheduleInEventQueue(() =>
                    {
                        _dialogs.Show(new GeneralDialogViewModel(
                            () => Texts.LanguageChangedDialogTitle,
                            new object[] { value.EnglishName },
                            () => Texts.LanguageChangedDialogDescription,
                            primaryButtonText: () => Texts.ButtonRestart,
                            secondaryButtonText: () => Texts.ButtonDoLater,
                            primaryButtonAction: () => _culture.ApplyCulture(value),
                            secondaryButtonAction: () => SyncTask.Run(() => Set(ref _selectedLanguage, oldValue))));
                    });
                }
            }
        }

        /// <summary>
        /// Makes the boot sequence await Init before app start, so Languages and SelectedLanguage
        /// are loaded first.
        /// </summary>
        public bool InitMustBeAwaitedBeforeAppStart => true;

        public async Task Init()
        {
            _languages = _culture.GetAvailableCultures();
            // Writes the field directly, bypassing the setter, so loading the current culture does
            // not open the restart dialog.
            _selectedLanguage = await _culture.GetCurrentCulture();
        }

        public void ShowUpdateDialog()
        {
            // Builds no dialog itself; it relies on the updates service raising its availability
            // event again for whatever listens to it.
            _updates.RepeatUpdateAvailableEvent();
        }

        public async void ToggleOsAutoStart()
        {
            try
            {
                // Logs the value from before the toggle, not the new one.
                Analytics.Log(new LaunchAppOnLoginSettingChanged(IsOsAutoStartEnabled));
                await _autoStartSetting.Overwrite(!IsOsAutoStartEnabled);
            }
            catch (DomainException e)
            {
                await _dialogs.ShowErrorDefaultDescription(() => Texts.ErrorAccessingAutoStart, ex: e);
            }
            finally
            {
                // Bindings re-read a value that stays unchanged until AutoStartEnabledChangedEvent
                // updates it. After a failed write, for example, the control shows the old state
                // again.
                NotifyOfPropertyChange(() => IsOsAutoStartEnabled);
            }
        }

        public async void ToggleThreatBlock()
        {
            // Logs the intended new value, the negation of the current one.
            Log.Info($"User: change setting ThreatBlock: '{IsThreatBlockEnabled==false}'");

            // With an active connection, the change is confirmed first. OK writes the negation of
            // IsThreatBlockEnabled as read when OK is pressed, and Cancel re-raises the property
            // so the control shows the unchanged value.
            if (_currentConnection.IsActive)
            {
                await _dialogs.Show(new GeneralDialogViewModel(
                    () => Texts.ReconnectNeededTitle,
                    null,
                    () => Texts.ReconnectNeededDescription,
                    primaryButtonText: () => Texts.ButtonOk,
                    secondaryButtonText: () => Texts.ButtonCancel,
                    primaryButtonAction: async () => await _threatBlockSetting.Overwrite(!IsThreatBlockEnabled),
                    secondaryButtonAction: () => SyncTask.Run(() => NotifyOfPropertyChange(() => IsThreatBlockEnabled))));
            }
            else
            {
                // With no active connection, the value is written right away.
                await _threatBlockSetting.Overwrite(!IsThreatBlockEnabled);
            }
        }

        public async void ToggleAlwaysOnVpn()
        {
            // Turning the setting off needs no confirmation.
            if (IsAlwaysOnVpnEnabled)
            {
                await SetAlwaysOnVpnInSettings(false);
            }
            else
            {
                // Turning it on goes through a dialog: Enable writes true, while Maybe later
                // re-raises the unchanged property so the control reverts.
                await _dialogs.Show(new GeneralDialogViewModel(
                    () => Texts.SettingsAlwaysOnVpnEnablingDialogTitle,
                    null,
                    () => Texts.SettingsAlwaysOnVpnEnablingDialogDescription,
                    primaryButtonText: () => Texts.ButtonEnable,
                    secondaryButtonText: () => Texts.ButtonMaybeLater,
                    primaryButtonAction: () => SetAlwaysOnVpnInSettings(true),
                    secondaryButtonAction: () => SyncTask.Run(() => NotifyOfPropertyChange(() => IsAlwaysOnVpnEnabled))));
            }
        }

        public async void ToggleLanAccess()
        {
            Log.Info($"User: change setting LanAccess: '{IsLanAccessEnabled == false}'");
            // Written with no dialog or error handling; the displayed value changes only when
            // LanAccessSettingChangedEvent arrives.
            await _lanAccessSetting.Overwrite(!IsLanAccessEnabled);
        }

        public async void ToggleKillSwitch()
        {
            Log.Info($"User: change setting KillSwitch: '{IsKillSwitchEnabled == false}'");
            try
            {
                await _isKillSwitchEnabledSetting.Overwrite(!IsKillSwitchEnabled);
            }
            catch (DomainException e)
            {
                // A DomainException shows an error dialog with a fixed title; the finally block
                // then re-raises the property so the control matches the stored value.
                await _dialogs.ShowErrorDefaultDescription(() => "Setting not saved", ex: e);
            }
            finally
            {
                NotifyOfPropertyChange(() => IsKillSwitchEnabled);
            }
        }

        public async void ToggleVpnNotifications()
        {
            Log.Info($"User: change setting VpnNotifications: '{AreVpnNotificationsEnabled == false}'");
            try
            {
                await _areVpnNotificationsEnabledSetting.Overwrite(!AreVpnNotificationsEnabled);
            }
            catch (DomainException e)
            {
                // Same pattern as the kill switch: error dialog on DomainException, then re-raise
                // the unchanged property.
                await _dialogs.ShowErrorDefaultDescription(() => "Setting not saved", ex: e);
            }
            finally
            {
                NotifyOfPropertyChange(() => AreVpnNotificationsEnabled);
            }
        }

        public Task Handle(IsKillSwitchEnabledChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                // A null NewValue falls back to false, and a forced value locks editing. Both
                // assignments feed the HasForcedSettings recomputation.
                IsKillSwitchEnabled = e.NewValue.IfNull(false);
                IsKillSwitchEditable = !e.IsForced;
            });
        }

        public Task Handle(AreVpnNotificationsEnabledChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                AreVpnNotificationsEnabled = e.NewValue.IfNull(false);
                AreVpnNotificationsEditable = !e.IsForced;
            });
        }

        /// <summary>
        /// The event's Title fills the NewAppVersionAvailable format.
        /// </summary>
        public Task Handle(UpdateAvailableEventBase e) => SyncTask.Run(() => UpdateState = string.Format(Texts.NewAppVersionAvailable, e.Title));

        /// <summary>
        /// Sets null, not the up-to-date text from the constructor.
        /// </summary>
        public Task Handle(NoUpdatesEvent a) => SyncTask.Run(() => UpdateState = null);

        public Task Handle(UpdatesUserRemoteSettingChangedEvent e) => SyncTask.Run(() => IsAutoUpdateEnabled = e.AutoUpdatesEnabled);

        public Task Handle(ThreatBlockSettingChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                IsThreatBlockEnabled = e.NewValue.IfNull(false);
                IsThreatBlockEditable = !e.IsForced;
            });
        }

        /// <summary>
        /// ThreatProtect has no editable flag; its being enabled alone counts as a forced setting
        /// in HasForcedSettings.
        /// </summary>
        public Task Handle(ThreatProtectSettingChangedEvent e) => SyncTask.Run(() => IsThreatProtectEnabled = e.NewValue.IfNull(false));

        public Task Handle(LanAccessSettingChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                IsLanAccessEnabled = e.NewValue.IfNull(false);
                IsLanAccessEditable = !e.IsForced;
            });
        }

        public Task Handle(AlwaysOnVpnEnabledChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                IsAlwaysOnVpnEnabled = e.NewValue.IfNull(false);
                IsAlwaysOnVpnEditable = !e.IsForced;
            });
        }

        /// <summary>
        /// Any supportability level other than Supported marks the version as expiring.
        /// </summary>
        public Task Handle(AppSupportabilityInfoChangedEvent e) => SyncTask.Run(() => IsExpiringVersion = e.Level != SupportabilityLevel.Supported);

        public Task Handle(AutoStartEnabledChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                // Same mapping as the other setting handlers: null gives false, and forced makes
                // the setting not editable.
                IsOsAutoStartEnabled = e.NewValue.IfNull(false);
                IsOsAutoStartEditable = !e.IsForced;
            });
        }

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Records an analytics event on each activation, before base activation runs.
            Analytics.Log(new OpenGeneralPreferences());
            await base.OnActivateAsync(cancellationToken);
        }

        /// <summary>
        /// Shared by both ToggleAlwaysOnVpn branches; the property itself updates later through
        /// AlwaysOnVpnEnabledChangedEvent.
        /// </summary>
        async Task SetAlwaysOnVpnInSettings(bool newValue)
        {
            Log.Info($"User: change setting AlwaysOnVpn: '{newValue}'");
            await _alwaysOnVpnSetting.Overwrite(newValue);
        }
    }
}
