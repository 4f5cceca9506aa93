using System.Collections.Generic;
using System.Threading.Tasks;
using CalsaTra.Authentication.Events;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Dialogs;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Domain2.MfaShared;
using CalsaTra.Mfa.Enable.Events;
using CalsaTra.Resources;
using DalnoTro.Utils;

namespace CalsaTra.Mfa.Enable;

/// <summary>
/// Last step of a setup: shows the recovery codes (none when another method was already on) and
/// ends the setup, back to the sign-in screen when it came from a sign-in, else closing the window.
/// </summary>
public class EnableMfaRecoveryCodesViewModel :
    B2BMfaScreen,
    IListen<RecoveryCodesReceivedEvent>,
    IListen<UserLoggedInEvent>,
    IListen<UserLoggedOutEvent>
{
    private readonly IDialogs _dialogs;

    private List<string> _recoveryCodes = new List<string>();
    private MfaType _mfaType;
    private bool _isUserLoggedIn;

    public override MfaScreenType MfaScreenType { get; } = MfaScreenType.SetupRecoveryCodes;
    protected override AnalyticEventBase ShowWindowAnalyticsEvent => new ShowMfaRecoveryCodesScreen();

    /// <summary>
    /// The codes are used up by the verification, so the step before cannot be repeated.
    /// </summary>
    public override bool CanGoBack => false;

    public EnableMfaRecoveryCodesViewModel(IDialogs dialogs, IEvents events, ILog log, IAnalytics analytics)
        : base(events, log, analytics)
    {
        _dialogs = dialogs;

        DisplayName = string.Format(Texts.AccessibilityMfaSetupTemplate, Texts.AccessibilityMfaRecoveryCodesTitle);
    }

    public List<string> RecoveryCodes
    {
        get => _recoveryCodes;
        private set => Set(ref _recoveryCodes, value);
    }

    /// <summary>
    /// With codes on screen, the user first confirms having saved them.
    /// </summary>
    public async Task TryClose()
    {
        if (RecoveryCodes.Count > 0 && await _dialogs.Show(new GeneralDialogViewModel(
                () => Texts.Enable2faCloseRecoveryTitle,
                description: _mfaType == MfaType.Sms
                    ? () => Texts.Enable2faCloseRecoverySmsDescription
                    : () => Texts.Enable2faCloseRecoveryAppDescription,
                primaryButtonText: () => Texts.Enable2faCloseRecoveryYesButton,
                secondaryButtonText: () => Texts.Enable2faCloseRecoveryNoButton)) != true)
        {
            return;
        }

        Log.Info("User: Finish 2FA setup");
        if (_isUserLoggedIn)
        {
            await ((Caliburn.Micro.IClose)Parent).TryCloseAsync();
        }
        else
        {
            await Events.Publish(new GoToSelectedLoginFromMfaCmd(isMfaTimeout: false));
        }
    }

    public Task Handle(RecoveryCodesReceivedEvent e) => SyncTask.Run(() =>
    {
        _mfaType = e.MfaType;
        RecoveryCodes = e.RecoveryCodes ?? new List<string>();
    });

    public Task Handle(UserLoggedInEvent e) => SyncTask.Run(() => _isUserLoggedIn = true);

    public Task Handle(UserLoggedOutEvent e) => SyncTask.Run(() => _isUserLoggedIn = false);
}
