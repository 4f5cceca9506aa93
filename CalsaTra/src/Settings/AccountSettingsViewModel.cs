/*
 * Backs the account settings screen: it shows the user's email, organization and MFA methods, and
 * lets the user log out or enable and disable MFA methods. State arrives through events, and MFA
 * configuration is applied only after the first feature-flag event, because the deprecate-SMS flag
 * changes which items are listed and whether MFA counts as enabled. The most recent configuration
 * is kept so that a later flag change can re-apply it. Disabling a method runs in order: a
 * confirmation dialog, the disable call, then either a logout (the last method under forced MFA)
 * or a result dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.FeatureFlags;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Dialogs;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain2.FeatureFlags;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Domain2.MfaShared;
using CalsaTra.Domain2.User;
using CalsaTra.Mfa;
using CalsaTra.Resources;

namespace CalsaTra.Settings
{
    public class AccountSettingsViewModel :
        SettingsScreen,
        IListen<UserInfoEmailChangedEvent>,
        IListen<UserLoggedInEvent>,
        IListen<UserLoggedOutEvent>,
        IListen<MfaConfigurationChangedEvent>,
        IListen<MfaForcedUserRemoteSettingChangedEvent>,
        IListen<FeatureFlagsChangedEvent>
    {
        private readonly ILoginFlow _loginFlow;
        private readonly IMfaDisable _mfaDisable;
        private readonly IDialogs _dialogs;

        /// <summary>
        /// The configuration last applied by the MFA handler. It is null while a new configuration
        /// is waiting for feature flags, so the flag handler does not re-apply an outdated list in
        /// the meantime.
        /// </summary>
        private List<MfaConfigurationItem>? _lastMfaConfiguration;
        /// <summary>
        /// Set from the DeprecateSms2fa feature flag. It affects IsMfaEnabled, whether the SMS row
        /// is removed, and which description is shown after a disable.
        /// </summary>
        private bool _deprecateSms2fa;

        /// <summary>
        /// These fields are assigned only through event handlers, so they hold null until the
        /// matching event arrives.
        /// </summary>
        private string _email = null!;
        private string _organization = null!;
        private bool _isMfaConfigurationLoaded;
        private bool _isMfaEnabled;
        private bool _isMfaForced;
        private List<MfaConfigurationItem> _mfaConfigurationItems = null!;
        private MfaType? _busyMfaType;

        /// <summary>
        /// Completed by the first feature-flag event and never reset. Only configuration events
        /// that arrive before any flags actually wait on it.
        /// </summary>
        private readonly TaskCompletionSource<bool> _featureFlagsTcs = new();

        public AccountSettingsViewModel(
            IEvents events,
            ILoginFlow loginFlow,
            ILog log,
            IAnalytics analytics,
            IDialogs dialogs,
            IMfaDisable mfaDisable)
            : base(events, log, analytics)
        {
            DisplayName = Texts.AccountSettingsTitle;

            _loginFlow = loginFlow;
            _dialogs = dialogs;
            _mfaDisable = mfaDisable;
        }

        public string Email
        {
            get => _email;
            private set => Set(ref _email, value);
        }

        public string Organization
        {
            get => _organization;
            private set => Set(ref _organization, value);
        }

        public bool IsMfaConfigurationLoaded
        {
            get => _isMfaConfigurationLoaded;
            private set => Set(ref _isMfaConfigurationLoaded, value);
        }

        public bool IsMfaEnabled
        {
            get => _isMfaEnabled;
            private set => Set(ref _isMfaEnabled, value);
        }

        public bool IsMfaForced
        {
            get => _isMfaForced;
            private set => Set(ref _isMfaForced, value);
        }

        public List<MfaConfigurationItem> MfaConfigurationItems
        {
            get => _mfaConfigurationItems;
            private set
            {
                // Set reports whether the value changed. The derived count property is
                // re-announced only then, because it is computed from this list.
                if (Set(ref _mfaConfigurationItems, value))
                {
                    NotifyOfPropertyChange(nameof(HasMoreThanOneMfaTypesEnabled));
                }
            }
        }

        /// <summary>
        /// Counts enabled items. For example, TOTP and SMS both enabled gives 2 &gt; 1, so the
        /// result is true.
        /// </summary>
        public bool HasMoreThanOneMfaTypesEnabled => _mfaConfigurationItems.Count(i => i.Enabled) > 1;

        public MfaType? BusyMfaType
        {
            get => _busyMfaType;
            private set => Set(ref _busyMfaType, value);
        }

        public async void Logout()
        {
            // The logout is logged to analytics before the login flow's logout is awaited.
            Analytics.Log(new LogoutByUser());
            await _loginFlow.Logout();
        }

        public Task EnableMfaMethod(MfaConfigurationItem mfaConfigurationItem)
        {
            // The method is not async, so a method with no setup screen throws from the mapping
            // straight to the caller instead of returning a faulted task.
            return Events.Publish(new GoToMfaScreenCmd(MapToSetupScreen(mfaConfigurationItem.Method)));
        }

        public async Task DisableMfaMethod(MfaConfigurationItem mfaConfigurationItem)
        {
            // The confirmation returns false without showing a dialog while another disable is in
            // progress, so two disables cannot overlap.
            if (await GetDisableConfirmation(mfaConfigurationItem.Method))
            {
                await DisableMfaMethod(mfaConfigurationItem.Method);
            }
        }

        public Task Handle(UserInfoEmailChangedEvent e)
        {
            return SyncTask.Run(() => Email = e.Email);
        }

        public Task Handle(UserLoggedInEvent e)
        {
            return SyncTask.Run(() => Organization = e.OrganizationId);
        }

        public Task Handle(UserLoggedOutEvent e)
        {
            // Only the loaded flag is cleared. The item list and the stored configuration keep
            // their old values until the next configuration event.
            return SyncTask.Run(() => IsMfaConfigurationLoaded = false);
        }

        public async Task Handle(MfaConfigurationChangedEvent e)
        {
            // Cleared before waiting so that a flag event arriving during the wait does not reload
            // the previous configuration.
            _lastMfaConfiguration = null;
            // Blocks until the first feature-flag event, so items are filtered with the real
            // DeprecateSms2fa value.
            await _featureFlagsTcs.Task;
            ReloadMfaConfiguration(e.MfaConfigurationItems);
            // Stored only after the reload, so later flag changes re-apply this configuration.
            _lastMfaConfiguration = e.MfaConfigurationItems;
        }

        public Task Handle(MfaForcedUserRemoteSettingChangedEvent e)
        {
            return SyncTask.Run(() => IsMfaForced = e.IsForced);
        }

        public Task Handle(FeatureFlagsChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                _deprecateSms2fa = e.Flags.Contains(FeatureFlag.DeprecateSms2fa);

                // TrySetResult affects only the first flag event. Later calls leave the task as it
                // is and return false.
                _featureFlagsTcs.TrySetResult(true);
                // A flag change re-filters the last configuration with the new flag value. If no
                // configuration has been applied yet, nothing happens here.
                if (_lastMfaConfiguration != null)
                {
                    ReloadMfaConfiguration(_lastMfaConfiguration);
                }
            });
        }

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            Analytics.Log(new OpenAccountPreferences());
            await base.OnActivateAsync(cancellationToken);
        }

        private async Task<bool> GetDisableConfirmation(MfaType mfaType)
        {
            // A disable is already running for some method, so the request is answered as "not
            // confirmed".
            if (BusyMfaType.HasValue)
            {
                return false;
            }

            // The warning dialog is chosen when MFA is forced and no other enabled method remains.
            // For example, with forced MFA and only TOTP enabled, disabling TOTP finds no other
            // enabled item and gets the warning. If SMS is also enabled, the normal "are you sure"
            // dialog is shown.
            var viewModel = (IsMfaForced && !MfaConfigurationItems.Any(x => x.Enabled && x.Method != mfaType))
                    ? new GeneralDialogViewModel(
                        () => Texts.Disable2faLastForcedConfirmTitle,
                        null,
                        () => Texts.Disable2faLastForcedConfirmDescription,
                        null,
                        () => Texts.ButtonIUnderstand,
                        () => Texts.ButtonCancel,
                        null,
                        null,
                        null,
                        null,
                        null)
                    : new GeneralDialogViewModel(
                        () => Texts.DialogTitleAreYouSure,
                        null,
                        MapToDisableConfirmDescription(mfaType),
                        null,
                        () => Texts.ButtonYes,
                        () => Texts.ButtonCancel,
                        null,
                        null,
                        null,
                        null,
                        null);

            // The dialog result is a nullable bool. A null result, such as a dialog closed without
            // a choice, counts as not confirmed.
            return (await _dialogs.Show(viewModel)).GetValueOrDefault();
        }

        private async Task DisableMfaMethod(MfaType mfaType)
        {
            // Marks the method as busy for the whole operation. It is cleared at the end whether
            // or not the disable succeeded.
            BusyMfaType = mfaType;
            if (await _mfaDisable.DisableMfaMethod(mfaType, VerificationType.EmailCode))
            {
                // Read from the current list, which may still show this method as enabled.
                // Excluding it by method gives the state after the disable.
                var otherMfaMethodsEnabled = MfaConfigurationItems.Any(x => x.Enabled && x.Method != mfaType);
                // Forced MFA with nothing left enabled ends the session instead of showing the
                // result dialog.
                if (!otherMfaMethodsEnabled && IsMfaForced)
                {
                    await _loginFlow.Logout();
                }
                else
                {
                    await _dialogs.ShowError(
                        MapToDisabledTitle(mfaType),
                        null,
                        MapToDisabledDescription(mfaType, otherMfaMethodsEnabled),
                        null,
                        () => Texts.ButtonOk);
                }
            }

            BusyMfaType = null;
        }

        private static MfaScreenType MapToSetupScreen(MfaType mfaType)
        {
            return mfaType switch
            {
                MfaType.Totp => MfaScreenType.SetupAppIntro,
                MfaType.Sms => MfaScreenType.SetupSmsPhoneNumber,
                _ => throw new NotImplementedException($"AccountSettingsViewModel has no setup case for {mfaType}"),
            };
        }

        /// <summary>
        /// Returns a lambda for the dialog to read the text from. Methods other than TOTP and SMS
        /// throw here, before any dialog is shown.
        /// </summary>
        private static Expression<Func<string>> MapToDisableConfirmDescription(MfaType mfaType)
        {
            return mfaType switch
            {
                MfaType.Totp => () => Texts.Disable2faConfirmAppDescription,
                MfaType.Sms => () => Texts.Disable2faConfirmSmsDescription,
                _ => throw new NotSupportedException($"AccountSettingsViewModel has no disable case for {mfaType}"),
            };
        }

        private static Expression<Func<string>> MapToDisabledTitle(MfaType mfaType)
        {
            return mfaType switch
            {
                MfaType.Totp => () => Texts.Disable2faAlternativeDisabledAppTitle,
                MfaType.Sms => () => Texts.Disable2faAlternativeDisabledSmsTitle,
                _ => throw new NotImplementedException($"AccountSettingsViewModel has no disabled message case for {mfaType}")
            };
        }

        private Expression<Func<string>> MapToDisabledDescription(MfaType mfaType, bool isOtherMfaEnabled)
        {
            // The first matching arm wins. With the flag on, TOTP always gets the app description.
            // Otherwise, no remaining method gives the "last one" text, and anything else gets the
            // alternative text. For example, SMS with another method enabled and the flag off
            // falls through to the alternative text.
            return (mfaType, isOtherMfaEnabled, _deprecateSms2fa) switch
            {
                (MfaType.Totp, _, true) => () => Texts.Disable2faDisabledAppDescription,
                (_, false, _) => () => Texts.Disable2faLastOneDisabledDescription,
                _ => () => Texts.Disable2faAlternativeDisabledDescription,
            };
        }

        private void ReloadMfaConfiguration(IEnumerable<MfaConfigurationItem> mfaConfigurationItems)
        {
            IsMfaConfigurationLoaded = true;
            // With the flag on, MFA counts as enabled even when no item is enabled.
            IsMfaEnabled = _deprecateSms2fa || mfaConfigurationItems.Any(x => x.Enabled);

            // Unknown and Recovery entries are dropped. Enabled items come first, then TOTP before
            // the others, and OrderBy keeps the input order within ties. For example, SMS enabled
            // and TOTP disabled yields SMS first, then TOTP.
            var items = mfaConfigurationItems
                .Where(x => x.Method is not MfaType.Unknown and not MfaType.Recovery)
                .OrderBy(x => x.Enabled ? 1 : 2)
                .ThenBy(x => x.Method is MfaType.Totp ? 1 : 2)
                .ToList();

            if (_deprecateSms2fa)
            {
                // With the flag on, the SMS row is removed only when no enabled item other than
                // TOTP exists. For example, with TOTP enabled and SMS disabled, SMS is removed; an
                // enabled SMS stays listed.
                if (items.All(x => !x.Enabled || x.Method is MfaType.Totp))
                {
                    items.RemoveAll(x => x.Method is MfaType.Sms);
                }
            }

            MfaConfigurationItems = items;
        }
    }
}
