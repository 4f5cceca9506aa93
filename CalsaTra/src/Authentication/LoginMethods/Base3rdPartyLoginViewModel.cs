/*
 * Shared base for sign-in screens that hand authentication to an external identity provider chosen
 * by the subclass's AuthenticationType. SetConfig stores the organization id, and SignInAsync
 * passes it with the provider to the login flow under a fresh cancellation token. Handled failures
 * record a failed attempt through the subclass's analytics factory, go back to method selection
 * when the attempt was auto-started, and show an error dialog. Deactivation and TryAgain cancel
 * the pending attempt and clear the busy flag, which SignInAsync itself leaves set.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Authentication.Events;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Dialogs;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain2.Exceptions;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Localization;
using CalsaTra.Resources;

namespace CalsaTra.Authentication.LoginMethods;

public abstract class Base3rdPartyLoginViewModel : B2BSingleAuthenticationTypeScreen
{
    private readonly ILoginFlow _loginFlow;
    private readonly IDialogs _dialogs;

    /// <summary>
    /// Token source of the attempt in flight; replaced on each SignInAsync and set to null by
    /// CancelLogin.
    /// </summary>
    private CancellationTokenSource _authenticationCancellation;
    private string _organization;
    private bool _isBusy;
    /// <summary>
    /// Set only by AutoStartFromLoginMethodSelectAsync; it decides whether a failed attempt
    /// publishes GoBackCmd before its error dialog.
    /// </summary>
    private bool _isFromLoginMethodSelect;

    protected Base3rdPartyLoginViewModel(
        IEvents events,
        ILoginFlow loginFlow,
        IDialogs dialogs,
        ILog log,
        IAnalytics analytics) : base(events, log, analytics)
    {
        _loginFlow = loginFlow;
        _dialogs = dialogs;
    }
    
    /// <summary>
    /// Resets both flags and cancels any pending attempt so a later activation starts idle; if the
    /// login flow honours the token, the awaited call ends in the OperationCanceledException
    /// branch.
    /// </summary>
    protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
    {
        IsBusy = false;
        IsFromLoginMethodSelect = false;
        CancelLogin();
        await base.OnDeactivateAsync(close, cancellationToken);
    }

    public string Organization
    {
        get => _organization;
        private set => Set(ref _organization, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set => Set(ref _isBusy, value);
    }

    public bool IsFromLoginMethodSelect
    {
        get => _isFromLoginMethodSelect;
        private set => Set(ref _isFromLoginMethodSelect, value);
    }
    
    public async Task SignInAsync()
    {
        // IsBusy blocks repeat clicks: it is set below and never cleared in this method, so later
        // calls return at once until TryAgain or deactivation reset it.
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        Log.Info($"User: Attempt login {AuthenticationType}");

        try
        {
            // Cancels any earlier source before replacing it, so an older attempt is not left
            // running on a token nobody can cancel any more.
            _authenticationCancellation?.Cancel();
            _authenticationCancellation = new CancellationTokenSource();

            await _loginFlow.LoginWith3rdParty(
                this.Organization, 
                AuthenticationType.ToAuthenticationProvider(), 
                _authenticationCancellation.Token
            );
            
            Analytics.Log(CreateLoginAttemptAnalyticsEvent(true));
        }
        catch (OperationCanceledException)
        {
            // Cancellation counts as neither success nor failure: it is only logged, with no
            // analytics event and no dialog.
            Log.Info($"LoginWith{AuthenticationType} cancelled");
        }
        catch (DeviceLimitReachedException)
        {
            Analytics.Log(CreateLoginAttemptAnalyticsEvent(false));
            // Navigation back runs before the dialog is awaited, so the error appears after
            // leaving this screen when the attempt was auto-started.
            await GoToInitialLoginWindow();
            await _dialogs.ShowError(
                title: () => Texts.API_1170_DEVICE_LIMIT_REACHED_TITLE,
                description: () => Texts.API_1170_DEVICE_LIMIT_REACHED_MESSAGE
            );
        }
        catch (RemoteErrorException rex)
        {
            Analytics.Log(CreateLoginAttemptAnalyticsEvent(false));
            await GoToInitialLoginWindow();
            await _dialogs.ShowError(
                title: () => Texts.ErrorUnableToLogin,
                description: rex.GetTranslatedMessageExpression()
            );
        }
        catch (DomainException ex)
        {
            Analytics.Log(CreateLoginAttemptAnalyticsEvent(false));
            await GoToInitialLoginWindow();
            await _dialogs.ShowErrorDefaultDescription(
                title: () => Texts.ErrorUnableToLogin,
                null,
                ex
            );
        }
    }

    private async Task GoToInitialLoginWindow()
    {
        if (IsFromLoginMethodSelect)
        {
            await Events.Publish(new GoBackCmd());
        }
    }

    /// <summary>
    /// async void wrapper for callers that cannot await; exceptions outside the caught types escape
    /// with no awaiting caller.
    /// </summary>
    public async void SignIn()
    {
        await SignInAsync();
    }
    
    public void TryAgain()
    {
        // Clearing IsBusy after cancelling is what lets the nested SignInAsync pass its busy
        // guard.
        CancelLogin();
        IsBusy = false;
        SignIn();
    }
    
    private void CancelLogin()
    {
        _authenticationCancellation?.Cancel();
        _authenticationCancellation = null;
    }

    public override async Task AutoStartFromLoginMethodSelectAsync()
    {
        IsFromLoginMethodSelect = true;
        await SignInAsync();
    }

    protected abstract AnalyticEventBase CreateLoginAttemptAnalyticsEvent(bool successful);

    public override void SetConfig(string organizationId)
    {
        this.Organization = organizationId;
    }
}
