/*
 * View model for email-and-password sign-in within an organization. The Username and Password
 * setters clear related errors, and a PropertyChanged handler re-announces CanSignIn and
 * IsPasswordEmpty when either changes. SignInAsync validates the username against an email
 * pattern, calls the login flow under its own cancellation token, turns failures into field or
 * general errors, and records analytics. Changing the organization or deactivating the screen
 * clears the entered credentials, and deactivation also cancels an attempt in flight.
 */
using System;
using System.Linq.Expressions;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain2.Exceptions;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Localization;
using CalsaTra.Resources;

namespace CalsaTra.Authentication.LoginMethods.Password
{
    public class PasswordLoginControlViewModel : B2BSingleAuthenticationTypeScreen
    {
        private readonly ILoginFlow _loginFlow;

        private CancellationTokenSource _cancellationTokenSource;
        private string _organization;
        private string _username;
        private SecureString _password;
        private bool _isBusy;
        
        /// <summary>
        /// Whole-string email pattern: one or more dot-separated atoms, an @, then one or more
        /// labels each followed by a dot, and a final label, so a domain with no dot fails.
        /// </summary>
        private readonly Regex _usernameRegex = new Regex(@"\A(?:[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])?)\Z");

        public PasswordLoginControlViewModel(
            IEvents events,
            ILoginFlow loginFlow,
            ILog log,
            IAnalytics analytics) : base(events, log, analytics)
        {
            DisplayName = string.Format(
                Texts.AccessibilityLoginFlowTemplate, 
                Texts.AccessibilityLoginWithEmailTitle
            );
            
            _loginFlow = loginFlow;

            // The derived properties have no setters of their own, so their change notices are
            // raised from here.
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(Username) || args.PropertyName == nameof(Password))
                {
                    NotifyOfPropertyChange(nameof(CanSignIn));
                }

                if (args.PropertyName == nameof(Password))
                {
                    NotifyOfPropertyChange(nameof(IsPasswordEmpty));
                }
            };
        }

        public override AuthenticationMethodType AuthenticationType => AuthenticationMethodType.EmailPassword;
        
        public string Organization
        {
            get => _organization;
            private set
            {
                // Only a real change of organization clears the username; setting the same id
                // keeps it.
                if (!Set(ref _organization, value))
                {
                    return;
                }
                
                Username = string.Empty;
            }
        }

        public string Username
        {
            get => _username;
            set
            {
                ClearAssociatedProperties();
                
                // Input is trimmed before storing, so surrounding spaces neither count toward
                // length nor break the pattern, and null stays null. Revalidation runs only when
                // the value changed and HasSingleErrorFor() returns true.
                if (!Set(ref _username, value?.Trim()) || !HasSingleErrorFor())
                {
                    return;
                }
                
                SilentValidateUsername();
            }
        }

        public SecureString Password
        {
            get => _password;
            set
            {
                ClearAssociatedProperties();
                
                Set(ref _password, value);
            }
        }

        /// <summary>
        /// True for both a null and a zero-length password.
        /// </summary>
        public bool IsPasswordEmpty => !(Password?.Length > 0);

        public bool IsBusy
        {
            get => _isBusy;
            private set => Set(ref _isBusy, value);
        }
        
        /// <summary>
        /// Needs at least three username characters and a non-empty password: "ab" fails and "abc"
        /// passes; a null value compares as false.
        /// </summary>
        public bool CanSignIn => Username?.Length > 2 && Password?.Length > 0;
        
        public async Task SignInAsync()
        {
            if (IsBusy)
            {
                return;
            }

            // ValidateUsername may set the email error on Username even when CanSignIn then blocks
            // the attempt.
            if (!ValidateUsername() || !CanSignIn)
            {
                return;
            }

            IsBusy = true;
            ClearAllErrors();

            Log.Info($"User: Attempt login {AuthenticationType}");

            // Kept in a local so the finally block below can tell whether the field still holds
            // this attempt's source.
            var cancellationTokenSource = _cancellationTokenSource = new CancellationTokenSource();

            try
            {
                try
                {
                    await _loginFlow.Login(Organization, Username, Password, cancellationTokenSource.Token);
                    Analytics.Log(new LoginWithPasswordAttempt(true));
                }
                finally
                {
                    // The field is cleared only if CancelSignIn has not already set it to null or
                    // replaced it.
                    if (cancellationTokenSource == _cancellationTokenSource)
                    {
                        _cancellationTokenSource = null;
                    }
                }

                // The username is cleared only after a successful login.
                Username = string.Empty;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is only logged, with no error shown and no analytics event.
                Log.Info("SignIn cancelled");
            }
            catch (RemoteErrorException rex)
            {
                // Server errors mark both fields with the translated message.
                SetMainErrorForTwoPropertiesAtOnce(rex.GetTranslatedMessage(), nameof(Username), nameof(Password));
                Analytics.Log(new LoginWithPasswordAttempt(false));

            }
            catch (Exception e) when (e is DomainException or System.NotSupportedException)
            {
                // Other domain failures show the generic message with no field marked; exceptions
                // of any other type propagate after the finally block resets IsBusy.
                SetMainErrorWithoutProperties(Texts.ErrorUnableToLogin);
                Analytics.Log(new LoginWithPasswordAttempt(false));
            }
            finally
            {
                // Unlike the third-party screens, the busy flag is released after every attempt.
                IsBusy = false;
            }
        }

        public async void SignIn()
        {
            await SignInAsync();
        }

        private void CancelSignIn()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = null;
        }

        public override void SetConfig(string organizationId)
        {
            Organization = organizationId;
        }
        
        public override Task AutoStartFromLoginMethodSelectAsync()
        {
            // no autostart
            return Task.CompletedTask;
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            CancelSignIn();
            // Clearing through the setters also clears related errors and raises the change
            // notices.
            Username = null;
            Password = null;
            
            await base.OnDeactivateAsync(close, cancellationToken);
        }

        public bool ValidateUsername()
        {
            // Drops the current single-property error first, so a stale message does not outlive
            // this check.
            ClearSinglePropertyError();
            
            return SilentValidateUsername();
        }
        
        private bool SilentValidateUsername()
        {
            // Null or short values pass without touching errors: "ab" returns true here, and
            // CanSignIn is what stops such a sign-in.
            if (Username == null || Username.Length <= 2)
            {
                return true;
            }

            var result = _usernameRegex.IsMatch(Username);

            if(result)
            {
                ClearSinglePropertyError();
                return result;
            }
            
            // A longer value that fails the pattern gets the email error on Username and returns
            // false.
            SetSinglePropertyError(Texts.ErrorEmailValidationText, nameof(Username));
            return result;
        }
    }
}
