/*
 * Drives the code check shared by the setup methods. Each change of VerificationCode clears the
 * field error and is normalised by the validation helper, and reaching the required length starts
 * Verify without a button press. IsBusy lets only one call run at a time. On success Verify logs
 * analytics, publishes the recovery codes, then navigates to the recovery-codes screen. An expired
 * setup token returns to sign-in, a service error shows its message at the field, and any other
 * domain error opens a dialog.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Authentication.Events;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Dialogs;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain2.Exceptions;
using CalsaTra.Domain2.MfaShared;
using CalsaTra.Domain2.User.Exceptions;
using CalsaTra.General.Helpers;
using CalsaTra.Mfa.Enable.Events;
using CalsaTra.Resources;

namespace CalsaTra.Mfa.Enable;

/// <summary>
/// Code check of a sign-in method being set up: verifies once the code reaches full length, then
/// hands the returned recovery codes on and opens the recovery-codes screen.
/// </summary>
public abstract class EnableMfaBaseVerifyViewModel : B2BMfaScreen
{
    private readonly B2BValidationHelper _validationHelper;

    private string? _verificationCode;
    private bool _isBusy;

    protected readonly IDialogs Dialogs;

    protected abstract MfaType MfaType { get; }

    protected EnableMfaBaseVerifyViewModel(
        IDialogs dialogs,
        IEvents events,
        ILog log,
        IAnalytics analytics,
        B2BValidationHelper validationHelper) : base(events, log, analytics)
    {
        Dialogs = dialogs;
        _validationHelper = validationHelper;

        // Errors raised by the validation helper are shown against the property they name.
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
            // Only a changed value at full length triggers Verify, so setting the same full code
            // again does not start a second check.
            if (Set(ref _verificationCode, _validationHelper.FixValue(value)) &&
                _validationHelper.IsRequiredLength(_verificationCode))
            {
                // Verify is not awaited: the setter returns at once, and Verify reports its own
                // outcome.
                Verify();
            }
        }
    }

    public bool IsBusy
    {
        get => _isBusy;
        protected set => Set(ref _isBusy, value);
    }

    /// <summary>
    /// The service call checking VerificationCode; it returns the recovery codes.
    /// </summary>
    protected abstract Task<List<string>> VerifyApiCall();

    protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
    {
        // Clearing the code on leave means a return visit starts empty. Null is not full length,
        // so no check starts.
        VerificationCode = null;
        await base.OnDeactivateAsync(close, cancellationToken);
    }

    private async Task Verify()
    {
        // A code completed while a call is still running is dropped.
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        try
        {
            ClearMainError();

            var recoveryCodes = await VerifyApiCall();
            Analytics.Log(new EnableMfaVerification(MfaType, true));

            await Events.Publish(new RecoveryCodesReceivedEvent(MfaType, recoveryCodes));
            await Events.Publish(new GoToMfaScreenCmd(MfaScreenType.SetupRecoveryCodes));
        }
        catch (InvalidMultiFactorSetupTokenException)
        {
            Events.PublishAndForget(new GoToSelectedLoginFromMfaCmd(isMfaTimeout: true));
        }
        catch (RemoteErrorException e)
        {
            // Setting the code to null goes through the setter, which clears the field error. The
            // error is therefore set after it, or it would be wiped.
            VerificationCode = null;
            SetSinglePropertyError(e.GetTranslatedMessage(), nameof(VerificationCode));
            Analytics.Log(new EnableMfaVerification(MfaType, false));
        }
        catch (DomainException e)
        {
            VerificationCode = null;
            Analytics.Log(new EnableMfaVerification(MfaType, false));
            await Dialogs.ShowErrorDefaultDescription(() => Texts.ErrorUnableToSetup2fa, ex: e);
        }
        finally
        {
            IsBusy = false;
        }
    }
}
