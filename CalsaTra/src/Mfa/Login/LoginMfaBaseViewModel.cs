/*
 * Shared logic for the login verification-code screens. Typed input goes through the validation
 * helper, and as soon as a changed value reaches the required length, the code is submitted with
 * the organization id from the earlier authentication-methods event and the subclass's method
 * type. One busy flag blocks overlapping submissions. The outcome decides whether the user stays
 * on the screen with an error or is sent back to the credential step.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Authentication.Events;
using CalsaTra.Authentication.Organization;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain2.Exceptions;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Domain2.LoginFlow.Exceptions;
using CalsaTra.Domain2.MfaShared;
using CalsaTra.General.Helpers;
using CalsaTra.Localization;
using CalsaTra.Resources;

namespace CalsaTra.Mfa.Login;

public abstract class LoginMfaBaseViewModel :
    B2BMfaScreen,
    IListen<AuthenticationMethodsLoadedEvent>
{
    private readonly ILoginFlow _loginFlow;
    private readonly B2BValidationHelper _validationHelper;

    private string? _organizationId;
    private string? _verificationCode;
    private bool _isBusy;

    protected abstract MfaType MfaType { get; }
    protected override AnalyticEventBase ShowWindowAnalyticsEvent => new ShowLoginMfaCodeScreen(MfaType);

    protected LoginMfaBaseViewModel(
        IEvents events,
        ILog log,
        IAnalytics analytics,
        ILoginFlow loginFlow,
        B2BValidationHelper validationHelper) : base(events, log, analytics)
    {
        _loginFlow = loginFlow;
        _validationHelper = validationHelper;

        // Validation errors raised by the helper become per-property errors on this view model.
        _validationHelper.ValidationErrorOccurred += (_, e) => SetSinglePropertyError(e.Error, e.PropertyName);
    }

    public int VerificationCodeLength => _validationHelper.RequiredLength;

    public char EmptyChar => _validationHelper.EmptyChar;

    public string? VerificationCode
    {
        get => _verificationCode;
        set
        {
            ClearSinglePropertyError();
            // Set returns false for an unchanged value, so assigning the same full code again does
            // not resubmit; the submit is started without being awaited.
            if (Set(ref _verificationCode, _validationHelper.FixValue(value)) &&
                _validationHelper.IsRequiredLength(_verificationCode))
            {
                Login();
            }
        }
    }

    public bool IsBusy
    {
        get => _isBusy;
        protected set => Set(ref _isBusy, value);
    }

    public Task Handle(AuthenticationMethodsLoadedEvent e)
    {
        // Kept for the next submit; it stays null until this event arrives.
        return SyncTask.Run(() => _organizationId = e.OrganizationId);
    }

    protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
    {
        // Clears the entered code and, through the setter, any error on it, so the screen opens
        // empty next time.
        VerificationCode = null;
        await base.OnDeactivateAsync(close, cancellationToken);
    }

    private async Task Login()
    {
        // A second full-length code entered while a submit is running is ignored.
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        try
        {
            ClearMainError();

            await _loginFlow.LoginMfa(_organizationId, VerificationCode, MfaType);
            Analytics.Log(new LoginMfaVerify(MfaType, true));
        }
        catch (OperationCanceledException)
        {
            Log.Info("SignIn cancelled");
        }
        catch (InvalidMultiFactorTokenException)
        {
            // Go back to login credentials.
            Events.PublishAndForget(new GoToSelectedLoginFromMfaCmd(isMfaTimeout: true));
            // Returning here still runs the finally, so the busy flag is reset; no failure
            // analytics are logged in this case.
            return;
        }
        catch (RemoteErrorException e)
        {
            // Cleared before the error is set, because the setter clears errors and would
            // otherwise wipe the new message.
            VerificationCode = null;
            SetSinglePropertyError(e.GetTranslatedMessage(), nameof(VerificationCode));
            Analytics.Log(new LoginMfaVerify(MfaType, false));
        }
        catch (DomainException)
        {
            // Other domain failures show a general message rather than an error on the code field.
            VerificationCode = null;
            SetMainErrorWithoutProperties(Texts.ErrorUnableToLogin);
            Analytics.Log(new LoginMfaVerify(MfaType, false));
        }
        finally
        {
            IsBusy = false;
        }
    }
}
