/*
 * Drives the SMS step of enabling two-factor sign-in: a PhoneNumberEnteredEvent stores the number
 * and sends a code, and the base class verifies the typed code through VerifySms. A successful
 * send starts a 60-second resend cooldown. IsResendTimeout, _lastResendTime and _lastSmsSentPhone
 * hold the cooldown state, and a periodic timer refreshes the countdown once a second. StopTimer
 * is the single place that ends the cooldown, and SendSms calls it before each send.
 */
using CalsaTra.Authentication.Events;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Dialogs;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain2.Exceptions;
using CalsaTra.Domain2.MfaShared;
using CalsaTra.Domain2.Timer;
using CalsaTra.Domain2.User;
using CalsaTra.Domain2.User.Exceptions;
using CalsaTra.General.Helpers;
using CalsaTra.Localization;
using CalsaTra.Mfa.Enable.Events;
using CalsaTra.Resources;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace CalsaTra.Mfa.Enable;

public class EnableMfaSmsVerifyViewModel : EnableMfaBaseVerifyViewModel, IListen<PhoneNumberEnteredEvent>
{
    private const int SecondsToWait = 60;

    private readonly IUser _user;
    private readonly IPeriodicTimer _periodicTimer;

    private DateTime _lastResendTime;
    private string? _lastSmsSentPhone;

    private readonly IDateTime _dateTime;

    public override MfaScreenType MfaScreenType { get; } = MfaScreenType.SetupSmsVerify;
    protected override MfaType MfaType { get; } = MfaType.Sms;

    private string? _phoneNumber = string.Empty;

    /// <summary>
    /// The base receives a validation helper that checks the code with char.IsDigit and shows the
    /// digits-only message.
    /// </summary>
    public EnableMfaSmsVerifyViewModel(
        IUser user,
        IDialogs dialogs,
        IEvents events,
        ILog log,
        IAnalytics analytics,
        IPeriodicTimer periodicTimer,
        IDateTime dateTime)
        : base(
            dialogs,
            events,
            log,
            analytics,
            new B2BValidationHelper(6, Texts.ValidationOnlyDigits, char.IsDigit))
    {
        _user = user;
        _dateTime = dateTime;
        _periodicTimer = periodicTimer;

        DisplayName = string.Format(Texts.AccessibilityMfaSetupTemplate, Texts.Enable2faSmsVerifyTitle);
    }

    protected override AnalyticEventBase ShowWindowAnalyticsEvent => new ShowMfaSmsVerifyScreen();

    public string? PhoneNumber
    {
        get => _phoneNumber;
        protected set => Set(ref _phoneNumber, value);
    }

    /// <summary>
    /// Whole elapsed seconds are truncated by the int cast. For example, 15.7 s after a send gives
    /// 60 - 15 = 45, and the value goes negative once 60 s pass.
    /// </summary>
    public int SecondsLeft => SecondsToWait - (int)(_dateTime.Now - _lastResendTime).TotalSeconds;
    public TimeSpan TimeRemaining => TimeSpan.FromSeconds(SecondsLeft);

    private bool _isResendTimeout;
    public bool IsResendTimeout
    {
        get => _isResendTimeout;
        protected set => Set(ref _isResendTimeout, value);
    }

    private bool _isSendingSms;
    public bool IsSendingSms
    {
        get => _isSendingSms;
        protected set => Set(ref _isSendingSms, value);
    }

    public async Task Handle(PhoneNumberEnteredEvent e)
    {
        // A different number ends the cooldown so it can be sent to at once. The same number keeps
        // the cooldown, so SendSms returns early.
        if (e.PhoneNumber != _lastSmsSentPhone)
        {
            StopTimer();
        }

        PhoneNumber = e.PhoneNumber;

        await SendSms();
    }

    public async Task SendSms()
    {
        // Blocks duplicate sends while the base is busy, while the cooldown runs, or while a
        // previous send is still awaiting.
        if (IsBusy || IsResendTimeout || IsSendingSms)
        {
            return;
        }

        ClearAllErrors();
        StopTimer();

        IsSendingSms = true;

        try
        {
            await _user.GetSmsCode(_phoneNumber!);
            // These are set only after GetSmsCode succeeds, so a failed send starts no cooldown.
            _lastSmsSentPhone = _phoneNumber;
            _lastResendTime = _dateTime.Now;
            IsResendTimeout = true;

            _periodicTimer.Schedule(TimeSpan.FromSeconds(1), RefreshSecondsLeft);
        }
        catch (InvalidMultiFactorSetupTokenException)
        {
            // The setup token is no longer valid, so the flow returns to login flagged as a
            // timeout.
            Events.PublishAndForget(new GoToSelectedLoginFromMfaCmd(isMfaTimeout: true));
        }
        catch (InvalidPhoneNumberException ex)
        {
            // The error is published for the number entry screen, then the flow goes back to it.
            Events.PublishAndForget(new InvalidPhoneNumberEvent(ex.GetTranslatedMessage()));
            await Events.Publish(new GoBackCmd());
        }
        catch (RemoteErrorException ex)
        {

            await Dialogs.ShowError(
                () => Texts.ErrorUnableToSetup2fa,
                description: ex.GetTranslatedMessageExpression());
        }
        catch (DomainException ex)
        {
            await Dialogs.ShowErrorDefaultDescription(() => Texts.ErrorUnableToSetup2fa, ex: ex);
        }
        finally
        {
            // Runs on success and on every caught or uncaught failure, so sending is never left
            // stuck on.
            IsSendingSms = false;
        }
    }

    protected override Task<List<string>> VerifyApiCall() => _user.VerifySms(VerificationCode);

    protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
    {
        // Cleared so a later activation does not show the old number.
        PhoneNumber = null;

        await base.OnDeactivateAsync(close, cancellationToken);
    }

    private Task RefreshSecondsLeft() =>
        SyncTask.Run(() =>
        {
            NotifyOfPropertyChange(nameof(TimeRemaining));
            NotifyOfPropertyChange(nameof(SecondsLeft));

            // At zero or below the cooldown ends, which lets SendSms run again.
            if (SecondsLeft <= 0)
            {
                StopTimer();
            }
        });

    /// <summary>
    /// This also forgets the last number, so a later event with any number counts as changed and
    /// calls StopTimer again, which is harmless.
    /// </summary>
    private void StopTimer()
    {
        IsResendTimeout = false;
        _lastSmsSentPhone = null;
        _periodicTimer.Stop();
    }
}
