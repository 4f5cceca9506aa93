/*
 * Two listeners feed one check: the flag handler records whether SMS codes are being retired, and
 * the multi-factor handler stores the user's methods. Both then run the same check, so the dialog
 * can appear whichever event arrives last.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.FeatureFlags;
using CalsaTra.Domain2.FeatureFlags;
using CalsaTra.Domain2.MfaShared;
using CalsaTra.Domain2.User;
using CalsaTra.Mfa;
using CalsaTra.Resources;

namespace CalsaTra.Dialogs.EventsHandlers
{
    /// <summary>
    /// While SMS sign-in codes are being retired, tells a user who signs in with SMS only that it
    /// will stop working and offers to set up the authenticator app. Shown once per app run.
    /// </summary>
    public class Sms2FaDeprecationHandler : IListen<FeatureFlagsChangedEvent>, IListen<MfaConfigurationChangedEvent>
    {
        private readonly IDialogs _dialogs;
        private readonly IEvents _events;
        private bool _isSmsDeprecated;
        /// <summary>
        /// Null until the first multi-factor event arrives; while it is null, the check does
        /// nothing.
        /// </summary>
        private List<MfaConfigurationItem> _mfaConfigurationItems;
        private bool _wasShown;

        public Sms2FaDeprecationHandler(IDialogs dialogs, IEvents events)
        {
            _dialogs = dialogs;
            _events = events;
        }

        public Task Handle(FeatureFlagsChangedEvent e)
        {
            // Each flag event overwrites this, so a later event without the flag turns the check
            // off again.
            _isSmsDeprecated = e.Flags.Contains(FeatureFlag.DeprecateSms2fa);
            return ShowIfSmsOnly();
        }

        public Task Handle(MfaConfigurationChangedEvent e)
        {
            _mfaConfigurationItems = e.MfaConfigurationItems;
            return ShowIfSmsOnly();
        }

        private Task ShowIfSmsOnly()
        {
            // Disabled methods are dropped. Example: Sms enabled and Totp disabled gives [Sms],
            // which passes; [Sms, Totp] returns early, and so does an empty list.
            var enabled = _mfaConfigurationItems?.Where(x => x.Enabled).Select(x => x.Method).ToList();
            if (_wasShown || !_isSmsDeprecated || enabled == null
                || !enabled.Contains(MfaType.Sms) || enabled.Contains(MfaType.Totp))
            {
                return Task.CompletedTask;
            }

            // Set before showing, so any later call returns early even while the dialog is still
            // open.
            _wasShown = true;
            return _dialogs.Show(new GeneralDialogViewModel(
                () => Texts.Sms2faSoonUnavailable,
                description: () => Texts.Sms2faSoonUnavailableDescription,
                primaryButtonText: () => Texts.Sms2faSoonUnavailableEnableTotpButton,
                secondaryButtonText: () => Texts.ButtonSkipForNow,
                primaryButtonAction: () => _events.Publish(new GoToMfaSetupAppIntroCmd())));
        }
    }
}
