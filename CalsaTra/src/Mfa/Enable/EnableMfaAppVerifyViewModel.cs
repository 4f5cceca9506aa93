/*
 * Plugs the authenticator into the shared verify step. It receives the secret by event from the
 * scan-code step, limits input to six digits, and sends the secret and the code to the service.
 * The base class then passes the returned recovery codes on.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Dialogs;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain2.MfaShared;
using CalsaTra.Domain2.User;
using CalsaTra.General.Helpers;
using CalsaTra.Mfa.Enable.Events;
using CalsaTra.Resources;
using DalnoTro.Utils;

namespace CalsaTra.Mfa.Enable;

/// <summary>
/// Code step of authenticator setup: the six-digit code is checked against the secret shown on
/// the step before.
/// </summary>
public class EnableMfaAppVerifyViewModel : EnableMfaBaseVerifyViewModel, IListen<TotpSecretReceivedEvent>
{
    private readonly IUser _user;

    private string? _totpSecret;

    public override MfaScreenType MfaScreenType { get; } = MfaScreenType.SetupAppVerify;
    protected override MfaType MfaType { get; } = MfaType.Totp;
    protected override AnalyticEventBase ShowWindowAnalyticsEvent => new ShowMfaTotpVerificationScreen();

    public EnableMfaAppVerifyViewModel(
        IUser user,
        IDialogs dialogs,
        IEvents events,
        ILog log,
        IAnalytics analytics)
        : base(
            dialogs,
            events,
            log,
            analytics,
            new B2BValidationHelper(6, Texts.ValidationOnlyDigits, char.IsDigit))
    {
        _user = user;

        DisplayName = string.Format(Texts.AccessibilityMfaSetupTemplate, Texts.Enable2faAppVerifyTitle);
    }

    /// <summary>
    /// Keeps the last secret published. Each visit to the scan-code step fetches and publishes a
    /// new one before this step opens, so the code is checked against the key the user was shown.
    /// </summary>
    public Task Handle(TotpSecretReceivedEvent e) => SyncTask.Run(() => _totpSecret = e.TotpSecret);

    protected override Task<List<string>> VerifyApiCall() => _user.VerifyTotp(_totpSecret, VerificationCode);
}
