/*
 * Login step for an SMS code. When a navigation command targets this screen, an SMS is requested.
 * A successful send starts a sixty-second resend cooldown, during which a one-second timer
 * refreshes the countdown properties until they reach zero and the cooldown ends. The masked phone
 * number comes from the supported-method list in the must-enter command, and code entry and
 * submission come from the base class.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Authentication.Events;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Dialogs;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain2.Exceptions;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Domain2.LoginFlow.Exceptions;
using CalsaTra.Domain2.MfaShared;
using CalsaTra.Domain2.Timer;
using CalsaTra.General.Helpers;
using CalsaTra.Localization;
using CalsaTra.Resources;
using Texts = CalsaTra.Resources.Texts;

namespace CalsaTra.Mfa.Login;

public class LoginMfaSmsViewModel :
    LoginMfaBaseViewModel,
    IListen<GoToMfaScreenCmd>,
    IListen<MustEnterMfaCmd>
{
    /// <summary>
    /// Length of the resend cooldown in seconds, counted from the last successful send.
    /// </summary>
    private const int SecondsToWait = 60;

    private readonly IDialogs _dialogs;
    private readonly ILoginFlow _loginFlow;
    private readonly IPeriodicTimer _periodicTimer;
    private readonly IDateTime _dateTime;

    private string _maskedPhoneNumber = string.Empty;
    private bool _isResendTimeout;
    private DateTime _lastResendTime;
    public override MfaScreenType MfaScreenType { get; } = MfaScreenType.LoginSms;

    protected override MfaType MfaType { get; } = MfaType.Sms;

    public LoginMfaSmsViewModel(
        IEvents events,
        ILog log,
        IAnalytics analytics,
        ILoginFlow loginFlow,
        IDialogs dialogs,
        IPeriodicTimer periodicTimer,
        IDateTime dateTime) : base(events, log, analytics, loginFlow,
        new B2BValidationHelper(6, Texts.ValidationOnlyDigits, char.IsDigit))
    {
        _dialogs = dialogs;
        _periodicTimer = periodicTimer;
        _dateTime = dateTime;
        DisplayName = string.Format(Texts.AccessibilityLoginFlowTemplate, Texts.AccessibilityLogin2faSmsTitle);
        _loginFlow = loginFlow;
    }

    public string MaskedPhoneNumber
    {
        get => _maskedPhoneNumber;
        protected set => Set(ref _maskedPhoneNumber, value);
    }

    /// <summary>
    /// Elapsed time is truncated to whole seconds: 45.7 s after a send gives 60 - 45 = 15. The
    /// value can fall to zero or below, which the refresh treats as the end of the cooldown.
    /// </summary>
    public int SecondsLeft => SecondsToWait - (int)(_dateTime.Now - _lastResendTime).TotalSeconds;

    public TimeSpan TimeRemaining => TimeSpan.FromSeconds(SecondsLeft);

    public bool IsResendTimeout
    {
        get => _isResendTimeout;
        protected set => Set(ref _isResendTimeout, value);
    }

    public Task Handle(MustEnterMfaCmd e)
    {
        return SyncTask.Run(() =>
        {
            // Takes the masked number from the first SMS entry; without an SMS entry the result is
            // null.
            string? maskedPhoneNumber =
                e.SupportedMfaList.FirstOrDefault(mfa => mfa.Method == MfaType.Sms)?.MaskedPhoneNumber;
            MaskedPhoneNumber = maskedPhoneNumber;

            return maskedPhoneNumber;
        });
    }

    public async Task Handle(GoToMfaScreenCmd e)
    {
        // Only commands aimed at this screen's type trigger a send, so navigating to the screen
        // sends the first SMS.
        if (e.MfaScreenType == MfaScreenType)
        {
            await SendSms();
        }
    }

    public async Task SendSms()
    {
        // Also the guard for resends: while busy or within the cooldown, a call does nothing.
        if (IsBusy || IsResendTimeout)
        {
            return;
        }

        // Stops any running countdown before a new send begins.
        _periodicTimer.Stop();

        IsBusy = true;
        ClearAllErrors();
        try
        {
            await _loginFlow.SendMfaSms();

            // The cooldown starts only after the send succeeds; a failure leaves resend available.
            _lastResendTime = _dateTime.Now;
            IsResendTimeout = true;
            _periodicTimer.Schedule(TimeSpan.FromSeconds(1), RefreshSecondsLeft);
        }
        catch (InvalidMultiFactorTokenException)
        {
            // An expired multi-factor token sends the user back to the credential step.
            Events.PublishAndForget(new GoToSelectedLoginFromMfaCmd(isMfaTimeout: true));
        }
        catch (RemoteErrorException remoteError)
        {
            await _dialogs.ShowError(
                title: () => Texts.ErrorUnableToSendSms,
                description: remoteError.GetTranslatedMessageExpression()
            );
        }
        catch (DomainException domainError)
        {
            // Other domain failures show a dialog with a default description.
            await _dialogs.ShowErrorDefaultDescription(() => Texts.ErrorUnableToSendSms, null, domainError);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private Task RefreshSecondsLeft()
    {
        return SyncTask.Run(() =>
        {
            NotifyOfPropertyChange(nameof(SecondsLeft));
            NotifyOfPropertyChange(nameof(TimeRemaining));

            // At zero or below, the cooldown ends and the timer stops, which lets SendSms run
            // again.
            if (SecondsLeft <= 0)
            {
                IsResendTimeout = false;
                _periodicTimer.Stop();
            }
        });
    }
}
