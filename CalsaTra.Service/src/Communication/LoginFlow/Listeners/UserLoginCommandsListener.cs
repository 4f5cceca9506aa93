/*
 * Routes the app's login, MFA login, third-party login, logout and exchange-token commands to the
 * domain. Subscribe registers five handlers with the messaging server. Each handler wraps one call
 * on IUser or IOAuthExchangeTokenSetter and passes its own name. The exchange-token handler uses
 * SafelyRunOnMainThread, and the others use RunOnMainThread.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Common.Domain.Encryption;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.User;
using CalsaTra.Infrastructure.User;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.LoginFlow;
using CalsaTra.ServiceContracts.LoginFlow.AppMessages;
using CalsaTra.Common.Domain.Log;

using AuthenticationProvider = CalsaTra.Domain.Api.Models.AuthenticationProvider;

namespace CalsaTra.Service.Communication.LoginFlow.Listeners
{
    public class UserLoginCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly IUser _user;
        private readonly IOAuthExchangeTokenSetter _exchangeToken;
        /// <summary>
        /// Supplies the Unprotect delegate that Login applies to the protected password bytes.
        /// </summary>
        private readonly IDataUnprotect _dataUnprotect;

        public UserLoginCommandsListener(IUser user, IOAuthExchangeTokenSetter exchangeToken, 
            IMainThread mainThread, ILog log, IMessagingServer messagingServer, IDataUnprotect dataUnprotect)
            : base(mainThread, log, messagingServer)
        {
            _user = user;
            _exchangeToken = exchangeToken;
            _dataUnprotect = dataUnprotect;
        }

        /// <summary>
        /// The password arrives as protected bytes. It is converted with _dataUnprotect.Unprotect
        /// inside the main-thread delegate, just before IUser.Login receives it.
        /// </summary>
        public Task Login(LoginCmd cmd) => RunOnMainThread(() =>
            _user.Login(cmd.OrganizationId, cmd.UserName, cmd.ProtectedPasswordBytes.UnprotectToSecureString(_dataUnprotect.Unprotect), CancellationToken.None),
            nameof(Login));

        /// <summary>
        /// The MFA type goes through the shared MapHelper.Map before it reaches IUser.LoginMfa.
        /// </summary>
        public Task LoginMfa(LoginMfaCmd cmd) => RunOnMainThread(
            () => _user.LoginMfa(cmd.OrganizationId, cmd.VerificationCode, MapHelper.Map(cmd.MfaType), CancellationToken.None),
            nameof(LoginMfa));

        public Task LoginWith3rdParty(LoginWith3rdPartyCmd cmd) => RunOnMainThread(
            () => _user.LoginWith3rdParty(cmd.OrganizationId, Map(cmd.AuthenticationProvider), CancellationToken.None),
            nameof(LoginWith3rdParty));

        /// <summary>
        /// Unlike the other handlers here, this one goes through SafelyRunOnMainThread.
        /// </summary>
        public Task SetExchangeToken(SetExchangeTokenCmd cmd) => 
            SafelyRunOnMainThread(() => _exchangeToken.Set(cmd.ExchangeToken), nameof(SetExchangeToken));

        /// <summary>
        /// isRemoteInitiated is false because this logout comes from the user through the app.
        /// </summary>
        public Task Logout(LogoutCmd _) => RunOnMainThread(() => _user.Logout(isRemoteInitiated: false),
            nameof(Logout));

        /// <summary>
        /// Each command type is bound here to one handler, so a new command needs both a handler
        /// method and a line here.
        /// </summary>
        protected override void Subscribe(IMessagingServer messaging)
        {
            messaging.Subscribe<LoginCmd>(Login);
            messaging.Subscribe<LoginMfaCmd>(LoginMfa);
            messaging.Subscribe<LoginWith3rdPartyCmd>(LoginWith3rdParty);
            messaging.Subscribe<LogoutCmd>(Logout);
            messaging.Subscribe<SetExchangeTokenCmd>(SetExchangeToken);
        }

        /// <summary>
        /// Converts the contract provider to the domain provider by member name; for example,
        /// Google maps to Google.
        /// </summary>
        private AuthenticationProvider Map(CalsaTra.ServiceContracts.LoginFlow.AuthenticationProvider authProvider)
        {
            switch (authProvider)
            {
                case CalsaTra.ServiceContracts.LoginFlow.AuthenticationProvider.Google:
                    return AuthenticationProvider.Google;
                case CalsaTra.ServiceContracts.LoginFlow.AuthenticationProvider.AzureAd:
                    return AuthenticationProvider.AzureAd;
                case CalsaTra.ServiceContracts.LoginFlow.AuthenticationProvider.Okta:
                    return AuthenticationProvider.Okta;
                case CalsaTra.ServiceContracts.LoginFlow.AuthenticationProvider.OneLogin:
                    return AuthenticationProvider.OneLogin;
                case CalsaTra.ServiceContracts.LoginFlow.AuthenticationProvider.Jumpcloud:
                    return AuthenticationProvider.Jumpcloud;
                // Any value without a case here throws InvalidOperationException. Because Map runs
                // inside the main-thread delegate, IUser.LoginWith3rdParty is not called for that
                // value.
                default:
                    throw new System.InvalidOperationException($"Can't map {authProvider} to {typeof(CalsaTra.ServiceContracts.LoginFlow.AuthenticationProvider)}.");
            }
        }
    }
}
