/*
 * Login step for an authenticator-app code: a six-digit, digits-only code that the base class
 * submits, plus a flag that tells the view whether SMS is among the methods the server offers.
 */
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Domain2.MfaShared;
using CalsaTra.General.Helpers;

namespace CalsaTra.Mfa.Login;

public class LoginMfaAppViewModel :
    LoginMfaBaseViewModel,
    IListen<MustEnterMfaCmd>
{
    private bool _isSmsAvailable;
    public override MfaScreenType MfaScreenType { get; } = MfaScreenType.LoginApp;

    public LoginMfaAppViewModel(
        IEvents events,
        ILog log,
        IAnalytics analytics,
        ILoginFlow loginFlow) : base(events, log, analytics, loginFlow,
        new B2BValidationHelper(6, Resources.Texts.ValidationOnlyDigits, char.IsDigit))
    {
        DisplayName =
            string.Format(Resources.Texts.AccessibilityLoginFlowTemplate, Resources.Texts.AccessibilityLogin2faAppTitle);
    }

    public bool IsSmsAvailable
    {
        get => _isSmsAvailable;
        private set => Set(ref _isSmsAvailable, value);
    }

    protected override MfaType MfaType { get; }

    public Task Handle(MustEnterMfaCmd e)
    {
        // True when any entry in the supported list uses the SMS method; an empty list gives
        // false.
        return SyncTask.Run(() => IsSmsAvailable = e.SupportedMfaList.Any(sm => sm.Method == MfaType.Sms));
    }
}
