/*
 * Login step for a recovery code: ten characters, letters or digits, with char.ToUpper handed to
 * the shared validation helper; submission and error handling come from the base class.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Domain2.MfaShared;
using CalsaTra.General.Helpers;
using CalsaTra.Resources;

namespace CalsaTra.Mfa.Login;

public class LoginMfaRecoveryCodeViewModel : LoginMfaBaseViewModel
{
    public override MfaScreenType MfaScreenType { get; } = MfaScreenType.LoginRecoveryCode;

    /// <summary>
    /// Sent to the login flow and to analytics as the recovery method.
    /// </summary>
    protected override MfaType MfaType { get; } = MfaType.Recovery;

    public LoginMfaRecoveryCodeViewModel(
        IEvents events,
        ILog log,
        IAnalytics analytics,
        ILoginFlow loginFlow) : base(events, log, analytics, loginFlow,
        new B2BValidationHelper(10, Texts.ValidationOnlyLettersAndDigits, char.IsLetterOrDigit, char.ToUpper))
    {
        DisplayName = string.Format(Texts.AccessibilityLoginFlowTemplate, Texts.Login2faRecoveryCodeTitle);
    }
}
