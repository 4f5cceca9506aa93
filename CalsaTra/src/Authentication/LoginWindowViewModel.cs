/*
 * Runs the login window as a conductor that shows one screen at a time: the organization screen,
 * then a single-method or multiple-method login screen, then MFA screens. The handlers here
 * respond to published commands and events and change the screen. Every change goes through
 * ActivateItemAsync, which records the screen on a history stack used for back navigation. The
 * logged-in state, set by the user events, decides whether closing asks to quit the application.
 * An MFA screen requested while the window is not active is stored until OnActivateAsync picks the
 * first screen.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using CalsaTra;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.AlwaysOnVpn;
using DalnoTro.Utils;
using CalsaTra.Authentication.Events;
using CalsaTra.Authentication.LoginMethods.Multiple;
using CalsaTra.Authentication.Organization;
using CalsaTra.Dialogs;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain2.Exceptions;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Domain2.LoginFlow.Organization;
using CalsaTra.Domain2.MfaShared;
using CalsaTra.Domain2.Shutdown;
using CalsaTra.Domain2.User;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.General;
using CalsaTra.General.Screens;
using CalsaTra.Mfa;
using CalsaTra.Resources;

namespace CalsaTra.Authentication
{
    public class LoginWindowViewModel : B2BConductor, IOnlyOneActiveWindow, IOverrideToString, IEquatable<LoginWindowViewModel>,
        IListen<AuthenticationMethodsLoadedEvent>,
        IListen<GoBackCmd>, IListen<GoToSingleAuthMethodAndStartCmd>, IListen<GoToMfaScreenCmd>,
        IListen<MustEnterMfaCmd>, IListen<MustSetupMfaCmd>, IListen<GoToSelectedLoginFromMfaCmd>,
        IListen<UserLoggedInEvent>, IListen<UserLoggedOutEvent>
    {
        private readonly ILoginFlow _loginFlow;
        private readonly IDialogs _dialogs;
        private readonly Organization.OrganizationViewModel _organizationViewModel;
        private readonly IPresetOrgId _presetOrgId;
        private readonly MultipleLoginViewModel _multipleLoginViewModel;
        private readonly IEnumerable<B2BSingleAuthenticationTypeScreen> _authenticationMethodsViewModels;
        private readonly IEnumerable<B2BMfaScreen> _mfaViewModels;
        private readonly IShutdown _shutdown;
        /// <summary>
        /// Every screen passed to ActivateItemAsync is pushed here, including screens re-activated
        /// by going back, so the top is the screen most recently activated.
        /// </summary>
        private readonly Stack<B2BScreen> _historyScreens = new Stack<B2BScreen>();
        /// <summary>
        /// Screen to show on the next activation instead of the organization screen. It is set when
        /// an MFA screen is requested while the window is not active, and it is used only once.
        /// </summary>
        private B2BScreen _startingViewModel;
        /// <summary>
        /// True only while ForceClose runs TryCloseAsync, so that CanCloseAsync lets the window
        /// close without the confirmation dialog.
        /// </summary>
        private bool _isForceClosing;
        private bool _isUserLoggedIn;
        private bool _canGoBack;

        public LoginWindowViewModel(Organization.OrganizationViewModel organizationViewModel,
            IPresetOrgId presetOrgId,
            MultipleLoginViewModel multipleLoginViewModel,
            IEnumerable<B2BSingleAuthenticationTypeScreen> authenticationMethodsViewModels,
            IEnumerable<B2BMfaScreen> mfaViewModels,
            ILoginFlow loginFlow,
            IAlwaysOnVpnTemporaryOffStateWidgetViewModel alwaysOnVpnTemporaryOffState,
            IShutdown shutdown,
            IDialogs dialogs,
            IEvents events,
            ILog log)
            : base(events, log)
        {
            _loginFlow = loginFlow;
            AovTemporaryOffState = alwaysOnVpnTemporaryOffState;
            _shutdown = shutdown;
            _dialogs = dialogs;
            _organizationViewModel = organizationViewModel;
            _presetOrgId = presetOrgId;
            _multipleLoginViewModel = multipleLoginViewModel;
            _authenticationMethodsViewModels = authenticationMethodsViewModels;
            _mfaViewModels = mfaViewModels;
        }

        public OnlyOneActiveWindowType Type => OnlyOneActiveWindowType.Login;

        public bool CanGoBack
        {
            get => _canGoBack;
            private set => Set(ref _canGoBack, value);
        }

        public IAlwaysOnVpnTemporaryOffStateWidgetViewModel AovTemporaryOffState { get; }

        /// <summary>
        /// The screen is pushed before it is activated. Back is offered only when there is a
        /// previous screen, and an MFA screen can also forbid it through its own CanGoBack; for
        /// example, a stack of [organization, multiple login] gives true.
        /// </summary>
        public async override Task ActivateItemAsync(B2BScreen item, CancellationToken cancellationToken = default)
        {
            _historyScreens.Push(item);
            CanGoBack = _historyScreens.Count > 1 && (item is B2BMfaScreen mfaScreen
                            ? mfaScreen.CanGoBack
                            : true);
            await base.ActivateItemAsync(item, cancellationToken);
        }

        /// <summary>
        /// Pops the current screen, then pops the previous one and re-activates it, which pushes it
        /// again: [organization, multiple login] becomes [organization], and CanGoBack turns false.
        /// </summary>
        public async Task Handle(GoBackCmd a)
        {
            _historyScreens.Pop();
            await ActivateItemAsync(_historyScreens.Pop());
        }

        public async Task Handle(AuthenticationMethodsLoadedEvent e)
        {
            // All screens receive the organization configuration before one of them is activated.
            ApplyAuthenticationMethodsConfigs(e);
            await ActivateItemAsync(GetViewForAuthenticationMethods(e));
        }

        public async Task Handle(GoToSingleAuthMethodAndStartCmd e)
        {
            // Single throws unless exactly one registered screen has the requested type. The
            // screen is activated before its login is auto-started.
            var viewModel = _authenticationMethodsViewModels.Single(a => a.AuthenticationType == e.AuthenticationMethodType);
            await ActivateItemAsync(viewModel);
            await viewModel.AutoStartFromLoginMethodSelectAsync();
        }

        public async Task Handle(GoToMfaScreenCmd e)
        {
            var mfaViewModel = _mfaViewModels.Single(vm => vm.MfaScreenType == e.MfaScreenType);
            // When the window is not active, the MFA screen is remembered and the window is shown;
            // OnActivateAsync then starts on that screen instead of the organization screen.
            if (IsActive)
            {
                await ActivateItemAsync(mfaViewModel);
            }
            else
            {
                _startingViewModel = mfaViewModel;
                await _dialogs.Show(this);
            }
        }

        public async Task Handle(MustEnterMfaCmd e)
        {
            // TOTP takes priority over SMS; if neither is supported, nothing is published.
            if (e.SupportedMfaList.Any(sm => sm.Method == MfaType.Totp))
            {
                await Events.Publish(new GoToMfaScreenCmd(MfaScreenType.LoginApp));
            }
            else if (e.SupportedMfaList.Any(sm => sm.Method == MfaType.Sms))
            {
                await Events.Publish(new GoToMfaLoginSmsCmd());
            }
        }

        public Task Handle(MustSetupMfaCmd e)
        {
            return Events.Publish(new GoToMfaSetupChooseMethodCmd());
        }

        public async Task Handle(GoToSelectedLoginFromMfaCmd e)
        {
            // When the user is logged in, the window closes without the quit prompt and the user
            // is logged out. Otherwise MFA screens are popped until the login screen before them
            // is reached, and that screen is re-activated. The timeout error below is shown after
            // either path.
            if (_isUserLoggedIn)
            {
                await ForceClose();
                await _loginFlow.Logout();
            }
            else
            {
                B2BScreen loginScreen;
                do
                {
                    loginScreen = _historyScreens.Pop();
                }
                while (loginScreen is B2BMfaScreen);

                await ActivateItemAsync(loginScreen);
            }

            if (e.IsMfaTimeout)
            {
                await _dialogs.ShowError(() => Texts.ErrorMfaTimeout);
            }
        }

        public Task Handle(UserLoggedInEvent e)
        {
            return SyncTask.Run(() =>
            {
                // Clearing the id lets OnActivateAsync fill in the preset id again at the next
                // login, because it only fills an empty field.
                _organizationViewModel.OrganizationId = "";
                _isUserLoggedIn = true;
            });
        }

        public Task Handle(UserLoggedOutEvent e)
        {
            return SyncTask.Run(() => _isUserLoggedIn = false);
        }

        public Task<ExpandoObject> GetInitialWindowSettings()
        {
            return Task.FromResult((ExpandoObject)null);
        }

        /// <summary>
        /// Does nothing when the window is not active. The flag is set only around TryCloseAsync,
        /// so the confirmation is skipped for this close only.
        /// </summary>
        public async Task ForceClose()
        {
            if (!IsActive)
            {
                return;
            }

            _isForceClosing = true;
            await TryCloseAsync();
            _isForceClosing = false;
        }

        public async override Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
        {
            if (_isForceClosing)
            {
                return true;
            }

            Log?.Info("User: Close window");

            var canClose = await base.CanCloseAsync(cancellationToken);
            // Once the user is logged in, the base result decides alone. Before login, a close the
            // base allows shows a confirmation dialog whose yes action shuts the application down,
            // and false is returned so the window stays open.
            if (!canClose || _isUserLoggedIn)
            {
                return canClose;
            }

            await _dialogs.Show<GeneralDialogViewModel>(new GeneralDialogViewModel(() => Texts.ConfirmCloseApp, null, () => Texts.ConfirmCloseAppDescription, null, () => Texts.ButtonYes, () => Texts.ButtonCancel, () => SyncTask.Run(() => _shutdown.Shutdown("Login window close"))));
            return false;
        }

        public override string ToString()
        {
            return $"{nameof(LoginWindowViewModel)}: ActiveItem: {ActiveItem}";
        }

        public bool Equals(LoginWindowViewModel other)
        {
            return base.Equals(other);
        }

        protected async override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // History starts empty each time the window opens, so back navigation cannot reach
            // screens from an earlier session.
            _historyScreens.Clear();

            // The continuation is not awaited, so activation does not wait for the preset id. It
            // runs on the UI context, only if the task completes successfully, and only if the
            // field is still empty, which keeps anything the user typed in the meantime.
            _presetOrgId.Get().ContinueWith(t =>
            {
                if (string.IsNullOrEmpty(_organizationViewModel.OrganizationId))
                {
                    _organizationViewModel.OrganizationId = t.Result;
                }
            }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());

            // A stored MFA screen takes priority once and is then cleared, so the next opening
            // starts on the organization screen.
            var initialScreen = _startingViewModel ?? _organizationViewModel as B2BScreen;
            _startingViewModel = null;
            await ActivateItemAsync(initialScreen, cancellationToken);
            await base.OnActivateAsync(cancellationToken);
        }

        private void ApplyAuthenticationMethodsConfigs(AuthenticationMethodsLoadedEvent eventArgs)
        {
            _multipleLoginViewModel.SetConfig(eventArgs.OrganizationId, eventArgs.AuthenticationMethods);
            // Every single-method screen gets the organization id, not only the one that will be
            // shown.
            _authenticationMethodsViewModels.Apply(vm => vm.SetConfig(eventArgs.OrganizationId));
        }

        private B2BScreen GetViewForAuthenticationMethods(AuthenticationMethodsLoadedEvent eventArgs)
        {
            // With one method, the matching single-method screen opens directly; with more, the
            // multiple-login screen opens. An empty list makes the inner Single throw, but
            // OrganizationViewModel shows an error instead of publishing an empty list.
            if (eventArgs.AuthenticationMethods.Count() <= 1)
            {
                return _authenticationMethodsViewModels.Single(a => a.AuthenticationType == eventArgs.AuthenticationMethods.Single());
            }
            else
            {
                return _multipleLoginViewModel;
            }
        }
    }
}
