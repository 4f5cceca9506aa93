/*
 * Drives sign-in, sign-out and multi-factor handling for the user. Each API login path that gets
 * past MFA ends in UpdateLoggedInInfo. That method loads all essential login infos from the API in
 * two waves, high priority first, then saves the organization id and runs onboarding. It finishes
 * by publishing UserLoggedInEvent or logging out. TryLoginFromStorage does the same from stored
 * data and needs an org id, stored tokens and every info to load. UserLoggedOutEvent is published
 * on a TokensDeletedEvent, not by Logout itself, and _initiatedLogout decides whether that
 * deletion is logged to analytics as LogoutByApp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Exceptions.RemoteError;
using CalsaTra.Domain.Mfa;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.EssentialLoginInfos;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.User
{
    public class User : IUser, IListen<TokensDeletedEvent>
    {
        /// <summary>
        /// Stored after a successful login; TryLoginFromStorage reads its OrganizationId back to
        /// decide whether a stored login is possible.
        /// </summary>
        public class OrganizationInfo
        {
            public string OrganizationId { get; set; }
        }

        private readonly IEvents _events;
        private readonly IAuthenticationApi _authenticationApi;
        private readonly IMfaDisableApi _mfaDisableApi;
        private readonly IMfaEnableSmsApi _authMfaSmsApi;
        private readonly IMfaEnableTotpApi _authMfaTotpApi;
        private readonly IAppContextRepository _appContextRepository;
        private readonly IEnumerable<IEssentialLoginInfo> _essentialLoginInfos;
        private readonly ILog _log;
        private readonly IAnalytics _analytics;
        private readonly IOAuthSecretFactory _oAuthSecretFactory;
        private readonly IOAuthExchangeTokenReceiver _oAuthExchangeTokenReceiver;
        private readonly IApiTokens _apiTokens;
        private readonly IOnboardingFlow _onboardingFlow;
        /// <summary>
        /// True only while Logout is awaiting SignOut; a TokensDeletedEvent handled in that window
        /// skips the LogoutByApp analytics entry.
        /// </summary>
        private bool _initiatedLogout;

        public User(IEvents events,
            IAuthenticationApi authenticationApi,
            IMfaDisableApi mfaDisableApi,
            IMfaEnableSmsApi authMfaSmsApi,
            IMfaEnableTotpApi authMfaTotpApi,
            IAppContextRepository appContextRepository,
            IEnumerable<IEssentialLoginInfo> essentialLoginInfos,
            ILog log,
            IAnalytics analytics,
            IOAuthSecretFactory oAuthSecretFactory,
            IOAuthExchangeTokenReceiver oAuthExchangeToken,
            IApiTokens apiTokens,
            IOnboardingFlow onboardingFlow)
        {
            _events = events;
            _authenticationApi = authenticationApi;
            _mfaDisableApi = mfaDisableApi;
            _authMfaSmsApi = authMfaSmsApi;
            _authMfaTotpApi = authMfaTotpApi;
            _appContextRepository = appContextRepository;
            _essentialLoginInfos = essentialLoginInfos;
            _log = log;
            _analytics = analytics;
            _oAuthSecretFactory = oAuthSecretFactory;
            _oAuthExchangeTokenReceiver = oAuthExchangeToken;
            _apiTokens = apiTokens;
            _onboardingFlow = onboardingFlow;
        }

        /// <summary>
        /// HandleMfa returns false when the API asks for MFA entry or setup, and then nothing is
        /// loaded here; LoginMfa is the method that completes login with a verification code.
        /// </summary>
        public async Task Login(string organizationId, string userName, SecureString password, CancellationToken cancelToken = default)
        {
            var isSuccessfulLogin = await HandleMfa(() => _authenticationApi.Login(organizationId, userName, password, cancelToken));

            if (isSuccessfulLogin)
            {
                await UpdateLoggedInInfo(organizationId, cancelToken);
            }
        }

        /// <summary>
        /// Not wrapped in HandleMfa, so MFA exceptions from this call reach the caller. The
        /// organization id is needed again because it is saved only inside UpdateLoggedInInfo.
        /// </summary>
        public async Task LoginMfa(string organizationId, string verificationCode, MfaType mfaType, CancellationToken cancelToken = default)
        {
            await _authenticationApi.LoginMfa(verificationCode, mfaType, cancelToken);
            await UpdateLoggedInInfo(organizationId, cancelToken);
        }

        /// <summary>
        /// Sign-in through a third-party provider: only the hash of a one-time secret goes out
        /// with the request, the user signs in on the provider's page, and the exchange token that
        /// comes back is traded, with the secret itself, for the API tokens.
        /// </summary>
        public async Task LoginWith3rdParty(string organizationId, AuthenticationProvider authenticationProvider, CancellationToken cancelToken = default)
        {
            // One secret per attempt: its hash goes out with the first request and the plain
            // secret only with the exchange token, so both must come from this same object.
            var secret = _oAuthSecretFactory.Create();
            var oAuthInfo = await _authenticationApi.GetOAuthInfo(organizationId, authenticationProvider, secret.SecretHash, cancelToken);

            // The redirect is published before Receive is awaited, since Receive waits for the
            // exchange token and nothing else in this method opens the login page.
            _events.PublishAndForget(new RedirectUserToLoginUriCmd(new Uri(oAuthInfo.LoginUrl)));

            var exchangeToken = await _oAuthExchangeTokenReceiver.Receive(cancelToken);
            var isSuccessfulLogin = await HandleMfa(() => _authenticationApi.LoginWithOAuth(exchangeToken, secret.Secret, cancelToken));

            if (isSuccessfulLogin)
            {
                await UpdateLoggedInInfo(organizationId, cancelToken);
            }
        }

        public async Task TryLoginFromStorage()
        {
            var orgInfo = await _appContextRepository.Get<OrganizationInfo>();
            // When IfNull falls back to the new OrganizationInfo, its OrganizationId is null,
            // which the check below treats as no stored login.
            var organizationId = orgInfo.IfNull(new OrganizationInfo()).OrganizationId;

            var hasOrgId = !string.IsNullOrEmpty(organizationId);
            // The && short-circuits, so stored tokens are not loaded at all when there is no org
            // id.
            var tryLoadFromRepo = hasOrgId && await _apiTokens.LoadFromRepository();

            // This is short-circuited as well: low-priority infos are read only if every
            // high-priority one returned true. For example, a stored UserInfo with a blank
            // identifier returns false and stops here before services or settings are touched.
            var isLoginSuccessful = tryLoadFromRepo &&
                    await TryLoadEssentialInfos(eui => eui.IsHighPriority) &&
                    await TryLoadEssentialInfos(eui => !eui.IsHighPriority);

            // The false argument marks a storage login; the API paths in UpdateLoggedInInfo pass
            // true.
            if (isLoginSuccessful)
                _events.PublishAndForget(new UserLoggedInEvent(organizationId, false));
            else
                _events.PublishAndForget(new UserLoggedOutEvent());
        }

        public async Task DisableMfaMethod(MfaType mfaType, string verificationCode, VerificationType verificationType, CancellationToken cancellationToken = default)
        {
            await _mfaDisableApi.DisableMfaMethod(mfaType, verificationCode, verificationType);
            // Expiring the MfaConfigurationItem list after disabling a method lets its holder
            // reload the now-changed configuration.
            _events.PublishAndForget(new ExpireDataCmd<List<MfaConfigurationItem>>());
        }

        public async Task<List<string>> VerifyTotp(string totpSecret, string verificationCode, CancellationToken cancellationToken = default)
        {
            var result = await _authMfaTotpApi.VerifyTotp(totpSecret, verificationCode, cancellationToken);

            // result?.Any() == false holds only for a non-null empty list, because a null result
            // compares null == false, which is false. For example, [] expires the MFA data, while
            // ["x"] and null do not.
            if (result?.Any() == false)
            {
                _events.PublishAndForget(new ExpireDataCmd<List<MfaConfigurationItem>>());
            }

            return result;
        }

        public async Task<List<string>> VerifySms(string verificationCode, CancellationToken cancellationToken = default)
        {
            var result = await _authMfaSmsApi.VerifySms(verificationCode, cancellationToken);

            // Same rule as VerifyTotp: only a non-null empty result expires the MFA configuration.
            if (result?.Any() == false)
            {
                _events.PublishAndForget(new ExpireDataCmd<List<MfaConfigurationItem>>());
            }

            return result;
        }

        /// <summary>
        /// Expires services, centralized settings and MFA configuration in one call; the method
        /// returns without waiting for any reload.
        /// </summary>
        public void RefreshRemoteSettings()
        {
            _events.PublishAndForget(new ExpireDataCmd<List<UserService>>());
            _events.PublishAndForget(new ExpireDataCmd<Api.Models.UserCentralizedSettings>());
            _events.PublishAndForget(new ExpireDataCmd<List<MfaConfigurationItem>>());
        }

        public async Task Logout(bool isRemoteInitiated = false)
        {
            // Set before SignOut and cleared in finally, so the flag is reset even when SignOut
            // throws.
            _initiatedLogout = true;

            try
            {
                await _authenticationApi.SignOut(isRemoteInitiated);
            }
            finally
            {
                _initiatedLogout = false;
            }
        }

        public Task Handle(TokensDeletedEvent e)
            => SyncTask.Run(() =>
            {
                // Token deletions while Logout is running are not logged as LogoutByApp; every
                // other deletion is.
                if (!_initiatedLogout)
                    _analytics.Log(new LogoutByApp());

                // Published in both cases, so listeners such as ServiceCredentials and UserInfo
                // clean up however the tokens were removed.
                _events.PublishAndForget(new UserLoggedOutEvent());
            });

        /// <summary>
        /// Turns the two MFA exceptions into false after announcing what the user must do. Any
        /// other exception propagates, and true means the call completed.
        /// </summary>
        private async Task<bool> HandleMfa(Func<Task> apiCall)
        {
            try
            {
                await apiCall();
                return true;
            }
            catch (MustEnterMfaException e)
            {
                _analytics.Log(new MfaAuthRequired());

                // The MFA configuration is fetched with the token carried by the exception, and
                // only enabled methods are offered to the user.
                _events.PublishAndForget(new MustEnterMfaCmd(
                    (await _authenticationApi.GetMfaConfiguration(e.MfaToken))
                        .Where(x => x.Enabled)));
                return false;
            }
            catch (MustSetupMfaException)
            {
                _analytics.Log(new MfaSetupRequired());
                _events.PublishAndForget(new MustSetupMfaCmd());
                return false;
            }
        }

        /// <summary>
        /// Infos load before the org id is written, so a failed load never stores the new
        /// organization id for a later storage login.
        /// </summary>
        private async Task UpdateLoggedInInfo(string organizationId, CancellationToken cancelToken)
        {
            try
            {
                // The high-priority wave, which includes UserInfo setting the per-user repository,
                // is awaited in full before the low-priority wave starts.
                await WhenAllSuccessful(_essentialLoginInfos.Where(eui => eui.IsHighPriority), cancelToken);
                await WhenAllSuccessful(_essentialLoginInfos.Where(eui => !eui.IsHighPriority), cancelToken);
                await _appContextRepository.Overwrite(new OrganizationInfo { OrganizationId = organizationId }.ToOption());

                // When onboarding is not agreed, the user is signed out again instead of being
                // reported as logged in.
                if (await _onboardingFlow.Agree())
                {
                    _events.PublishAndForget(new UserLoggedInEvent(organizationId, true));
                }
                else
                {
                    await Logout();
                }
            }
            catch (DomainException)
            {
                // Only DomainException publishes UserLoggedOutEvent before rethrowing; other
                // exception types propagate without it.
                _events.PublishAndForget(new UserLoggedOutEvent());
                throw;
            }
        }

        /// <summary>
        /// Casts each info's LoadFromApi to a token-taking delegate so Tasks.WhenAllSuccessful can
        /// run them all with the shared cancelToken.
        /// </summary>
        private async Task WhenAllSuccessful(IEnumerable<IEssentialLoginInfo> essentialLoginInfos, CancellationToken cancelToken)
        {
            await Tasks.WhenAllSuccessful(essentialLoginInfos
                .Select(eui => (Func<CancellationToken, Task>)eui.LoadFromApi), cancelToken);
        }

        /// <summary>
        /// Starts every matching repository load at once and succeeds only if all return true; with
        /// no matching infos, All over an empty array yields true.
        /// </summary>
        private async Task<bool> TryLoadEssentialInfos(Func<IEssentialLoginInfo, bool> whereFunc)
            => (await Task.WhenAll(_essentialLoginInfos.Where(whereFunc)
                    .Select(eui => eui.LoadFromRepository())))
                .All(b => b);
    }
}
