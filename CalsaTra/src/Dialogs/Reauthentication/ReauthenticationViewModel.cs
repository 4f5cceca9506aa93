using System;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain2.Exceptions;
using CalsaTra.Domain2.Timer;
using CalsaTra.Domain2.User;
using CalsaTra.General;
using CalsaTra.General.Helpers;
using CalsaTra.General.Screens;
using CalsaTra.Resources;
using DalnoTro.Utils;

namespace CalsaTra.Dialogs.Reauthentication;

/// <summary>
/// Dialog that e-mails the user a verification code and, once the full code is typed, runs the
/// action it confirms; it closes with true when that action succeeds.
/// </summary>
public class ReauthenticationViewModel : B2BScreen, IOverrideToString, IEquatable<ReauthenticationViewModel>
{
    private readonly IPeriodicTimer _periodicTimer;
    private readonly IDateTime _dateTime;
    private readonly IUser _user;
    private readonly IDialogs _dialogs;
    private readonly Func<string, Task> _confirmWithCode;
    private readonly B2BValidationHelper _validationHelper = new(6, Texts.ValidationOnlyDigits, char.IsDigit);

    private string _verificationCode;
    private bool _isBusy;
    private bool _isSendingCode;
    private bool _isResendTimeout;
    private int _secondsToWait;
    private DateTime _lastSendTime;

    public ReauthenticationViewModel(
        IEvents events,
        IPeriodicTimer periodicTimer,
        IDateTime dateTime,
        IUser user,
        IDialogs dialogs,
        ILog log,
        IAnalytics analytics,
        Func<string, Task> confirmWithCode) : base(events, log, analytics)
    {
        _periodicTimer = periodicTimer;
        _dateTime = dateTime;
        _user = user;
        _dialogs = dialogs;
        _confirmWithCode = confirmWithCode;

        _validationHelper.ValidationErrorOccurred += (_, e) => SetSinglePropertyError(e.Error, e.PropertyName);
        DisplayName = Texts.ReauthenticationTitle;
    }

    public int VerificationCodeLength => _validationHelper.RequiredLength;

    public char EmptyChar => _validationHelper.EmptyChar;

    public string VerificationCode
    {
        get => _verificationCode;
        set
        {
            ClearSinglePropertyError();
            if (Set(ref _verificationCode, _validationHelper.FixValue(value)) &&
                _validationHelper.IsRequiredLength(_verificationCode))
            {
                Confirm();
            }
        }
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set => Set(ref _isBusy, value);
    }

    public bool IsSendingCode
    {
        get => _isSendingCode;
        private set => Set(ref _isSendingCode, value);
    }

    public bool IsResendTimeout
    {
        get => _isResendTimeout;
        private set => Set(ref _isResendTimeout, value);
    }

    /// <summary>
    /// Seconds until the service sends another code, counted from the wait it gave with the last
    /// send; negative once the wait has passed.
    /// </summary>
    public int SecondsLeft => _secondsToWait - (int)(_dateTime.Now - _lastSendTime).TotalSeconds;

    /// <summary>
    /// Asks the service for a code; within its cooldown it sends none and answers the seconds left.
    /// </summary>
    public async Task ResendCode()
    {
        if (IsBusy || IsResendTimeout || IsSendingCode)
        {
            return;
        }

        ClearAllErrors();
        StopTimer();
        IsSendingCode = true;
        try
        {
            _secondsToWait = await _user.SendVerificationCode();
            _lastSendTime = _dateTime.Now;
            IsResendTimeout = true;
            _periodicTimer.Schedule(TimeSpan.FromSeconds(1), RefreshSecondsLeft);
        }
        catch (RemoteErrorException ex)
        {
            await _dialogs.ShowError(() => Texts.ErrorUnableToSendEmail, description: ex.GetTranslatedMessageExpression());
        }
        catch (DomainException ex)
        {
            await _dialogs.ShowErrorDefaultDescription(() => Texts.ErrorUnableToSendEmail, ex: ex);
        }
        finally
        {
            IsSendingCode = false;
        }
    }

    protected override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        await ResendCode();
    }

    /// <summary>
    /// The view model is shown again for each disable request, so it starts over on every visit.
    /// </summary>
    protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
    {
        StopTimer();
        VerificationCode = null;
        ClearAllErrors();
        await base.OnDeactivateAsync(close, cancellationToken);
    }

    /// <summary>
    /// One instance serves every request, so only the same instance counts as an open duplicate.
    /// </summary>
    public bool Equals(ReauthenticationViewModel other) => ReferenceEquals(this, other);

    /// <summary>
    /// The typed code is left out of the log.
    /// </summary>
    public override string ToString() => $"Title: {nameof(Texts.ReauthenticationTitle)}";

    private async Task Confirm()
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        try
        {
            ClearMainError();
            await _confirmWithCode(VerificationCode);
        }
        catch (RemoteErrorException e)
        {
            VerificationCode = null;
            SetSinglePropertyError(e.GetTranslatedMessage(), nameof(VerificationCode));
            return;
        }
        catch (DomainException e)
        {
            VerificationCode = null;
            SetMainErrorWithoutProperties(e.Message);
            return;
        }
        finally
        {
            IsBusy = false;
        }

        await TryCloseAsync(true);
    }

    private Task RefreshSecondsLeft() =>
        SyncTask.Run(() =>
        {
            NotifyOfPropertyChange(nameof(SecondsLeft));

            if (SecondsLeft <= 0)
            {
                StopTimer();
            }
        });

    private void StopTimer()
    {
        IsResendTimeout = false;
        _periodicTimer.Stop();
    }
}
