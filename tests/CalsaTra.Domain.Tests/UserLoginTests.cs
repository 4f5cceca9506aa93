/*
 * Drives the user login object through password, second-factor, third-party, storage-restore and
 * onboarding flows, using in-memory implementations of its collaborators. The constructor builds a
 * new broker, repository, collaborators and event recorders for every test, since xUnit creates a
 * new class instance per test. This means field changes such as RequireMfa or Agrees cannot leak
 * between tests. Each test sets those fields before calling the user object, then checks the
 * recorded login, logout, MFA and redirect events or the API call log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Exceptions.RemoteError;
using CalsaTra.Domain.Mfa;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.Tests
{
    public class UserLoginTests
    {
        /// <summary>
        /// Records "login" and "signout" in Calls and keeps the hash, secret and exchange token it
        /// receives so tests can inspect them. Login demands a second factor only when RequireMfa
        /// is set.
        /// </summary>
        private class AuthApi : IAuthenticationApi
        {
            public bool RequireMfa;
            public string MfaCode;
            public readonly List<string> Calls = new();
            public byte[] HashSent, SecretSent;
            public string ExchangeTokenSent;

            public Task Login(string organizationId, string email, SecureString password, CancellationToken ct = default)
            {
                Calls.Add("login");
                return RequireMfa
                    ? throw new MustEnterMfaException("mfa", "mfa-token", 401, null, null, null, (_, _) => { })
                    : Task.CompletedTask;
            }

            public Task<OAuthInfo> GetOAuthInfo(string organizationId, AuthenticationProvider provider, byte[] secretHash, CancellationToken ct = default)
            {
                HashSent = secretHash;
                return Task.FromResult(new OAuthInfo { LoginUrl = "https://sso.example/login" });
            }

            public Task LoginWithOAuth(string exchangeToken, byte[] secret, CancellationToken ct = default)
            {
                (ExchangeTokenSent, SecretSent) = (exchangeToken, secret);
                return Task.CompletedTask;
            }

            /// <summary>
            /// Offers TOTP enabled and SMS disabled, so a test can check that only enabled methods
            /// reach the user.
            /// </summary>
            public Task<List<MfaConfigurationItem>> GetMfaConfiguration(string mfaToken, CancellationToken ct = default)
                => Task.FromResult(new List<MfaConfigurationItem>
                {
                    new() { Method = MfaType.Totp, Enabled = true },
                    new() { Method = MfaType.Sms, Enabled = false },
                });

            public Task SendMfaSms(CancellationToken ct = default) => Task.CompletedTask;

            public Task LoginMfa(string verificationCode, MfaType mfaType, CancellationToken ct = default)
                => verificationCode == MfaCode ? Task.CompletedTask : throw new InvalidOperationException("wrong code");

            public Task SignOut(bool isRemoteInitiated = false) { Calls.Add("signout"); return Task.CompletedTask; }
        }

        private class UserInfoApi : IUserInfoApi
        {
            public Task<UserInfo> GetCurrentUser(CancellationToken ct = default) => Task.FromResult(new UserInfo("user-1", "a@b.c", null, null, null, null, null, null));
        }

        private class Onboarding : IOnboardingFlow
        {
            public bool Agrees = true;
            public Task<bool> Agree() => Task.FromResult(Agrees);
        }

        private class Tokens : IApiTokens
        {
            public Task<bool> LoadFromRepository() => Task.FromResult(true);
        }

        /// <summary>
        /// Acts as both the secret and its factory: Create returns this same object. Secret {1,2,3}
        /// and SecretHash {9,9} stay fixed and can be matched byte for byte.
        /// </summary>
        private class OAuthSecret : IOAuthSecret, IOAuthSecretFactory
        {
            public byte[] Secret { get; } = { 1, 2, 3 };
            public byte[] SecretHash { get; } = { 9, 9 };
            public IOAuthSecret Create() => this;
        }

        private class ExchangeToken : IOAuthExchangeTokenReceiver
        {
            public Task<string> Receive(CancellationToken ct) => Task.FromResult("exchange-1");
        }

        private readonly EventsBroker _events = Broker.Create();
        private readonly AuthApi _api = new();
        private readonly Onboarding _onboarding = new();
        private readonly AppContextRepository _appContext;
        private readonly User.User _user;
        private readonly Recorder<UserLoggedInEvent> _loggedIn;
        private readonly Recorder<UserLoggedOutEvent> _loggedOut;
        private readonly Recorder<MustEnterMfaCmd> _mfa;

        public UserLoginTests()
        {
            var repository = new MemoryRepository();
            _appContext = new AppContextRepository(repository);
            var userInfo = new User.EssentialLoginInfos.UserInfo(_events, new UserInfoApi(),
                new UserSettingsAndCacheRepository(repository, new NullLog()), _appContext);
            // The only essential login info is the UserInfo built above, which shares the broker
            // and app-context repository with the user object.
            _user = new User.User(_events, _api, null, null, null, _appContext, new IEssentialLoginInfo[] { userInfo },
                new NullLog(), new LoggingAnalytics(new NullLog()), new OAuthSecret(), new ExchangeToken(), new Tokens(), _onboarding);
            _loggedIn = new Recorder<UserLoggedInEvent>(_events);
            _loggedOut = new Recorder<UserLoggedOutEvent>(_events);
            _mfa = new Recorder<MustEnterMfaCmd>(_events);
        }

        [Fact]
        public async Task Password_login_announces_login_and_a_later_restore_finds_the_session()
        {
            // An online password login yields exactly one logged-in event, carrying the
            // organisation and IsLoginOnline true.
            await _user.Login("org-1", "a@b.c", new SecureString());

            Assert.Equal("org-1", Assert.Single(_loggedIn.Got).OrganizationId);
            Assert.True(_loggedIn.Got[0].IsLoginOnline);

            // A later restore from the same app-context repository finds the stored session and
            // publishes a second logged-in event, this time with IsLoginOnline false.
            await _user.TryLoginFromStorage();
            Assert.False(_loggedIn.Got[1].IsLoginOnline);
        }

        [Fact]
        public async Task Mfa_challenge_offers_enabled_methods_and_the_code_completes_login()
        {
            _api.RequireMfa = true;
            _api.MfaCode = "123456";

            await _user.Login("org-1", "a@b.c", new SecureString());

            Assert.Empty(_loggedIn.Got);
            // With a second factor demanded, no login is announced. The MFA command lists only
            // TOTP because SMS comes back disabled.
            Assert.Equal(new[] { MfaType.Totp }, Assert.Single(_mfa.Got).SupportedMfaList.Select(m => m.Method));

            // A wrong code throws and still announces no login; the matching code then completes
            // it.
            await Assert.ThrowsAsync<InvalidOperationException>(() => _user.LoginMfa("org-1", "000000", MfaType.Totp));
            Assert.Empty(_loggedIn.Got);

            await _user.LoginMfa("org-1", "123456", MfaType.Totp);
            Assert.Single(_loggedIn.Got);
        }

        [Fact]
        public async Task Declined_onboarding_signs_out_instead_of_logging_in()
        {
            _onboarding.Agrees = false;

            await _user.Login("org-1", "a@b.c", new SecureString());

            Assert.Empty(_loggedIn.Got);
            // When onboarding is declined, the login call is followed by a sign-out and no
            // logged-in event is published.
            Assert.Equal(new[] { "login", "signout" }, _api.Calls);
        }

        [Fact]
        public async Task Restore_without_a_stored_organization_announces_logged_out()
        {
            // The repository starts empty, so there is no stored organisation and the restore
            // announces a logout once.
            await _user.TryLoginFromStorage();

            Assert.Single(_loggedOut.Got);
            Assert.Empty(_loggedIn.Got);
        }

        [Fact]
        public async Task Third_party_login_sends_the_hash_redirects_and_trades_the_exchange_token_with_the_secret()
        {
            var redirects = new Recorder<RedirectUserToLoginUriCmd>(_events);

            // Trace: hash {9,9} goes to GetOAuthInfo. Its login URL becomes one redirect command.
            // The received "exchange-1" is then traded together with secret {1,2,3}, producing one
            // login.
            await _user.LoginWith3rdParty("org-1", AuthenticationProvider.Okta);

            Assert.Equal(new byte[] { 9, 9 }, _api.HashSent);
            Assert.Equal("https://sso.example/login", Assert.Single(redirects.Got).Uri.ToString());
            Assert.Equal("exchange-1", _api.ExchangeTokenSent);
            Assert.Equal(new byte[] { 1, 2, 3 }, _api.SecretSent);
            Assert.Single(_loggedIn.Got);
        }

        [Fact]
        public async Task A_second_onboarding_without_logout_in_between_completes()
        {
            // Builds a separate onboarding flow over its own new repository, independent of the
            // user object above.
            var repository = new MemoryRepository();
            var userRepository = new UserSettingsAndCacheRepository(repository, new NullLog());
            userRepository.SetUser("user-1");
            var flow = new OnboardingFlow(_events, userRepository, new AppContextRepository(repository));
            // The repository-ready, terms-not-shown and empty feature-flag events are handled in
            // this order before the first Agree.
            await flow.Handle(new UserRepositoryReadyEvent(true));
            await flow.Handle(new UserInfoShowTosChangedEvent(false));
            await flow.Handle(new FeatureFlags.FeatureFlagsChangedEvent(new Common.Domain.FeatureFlags.FeatureFlag[0], true));
            Assert.True(await flow.Agree());

            // The second Agree runs with no logout in between. It must return an already completed
            // task with true rather than waiting again.
            var again = flow.Agree();

            Assert.True(again.IsCompleted);
            Assert.True(await again);
        }
    }
}
