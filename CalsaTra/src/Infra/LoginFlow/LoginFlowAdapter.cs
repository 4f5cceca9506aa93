/*
 * Implements ILoginFlow by turning each call into a service command sent through IMessagingClient.
 * The returned tasks carry no result. Before sending, the app's MFA type and sign-in provider
 * values are translated into the service contract's enums. A provider with no mapping throws while
 * the command is being built, so nothing is sent in that case.
 */
using System;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Encryption;
using CalsaTra.Domain2.DataProtect;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Domain2.MfaShared;
using CalsaTra.Infra.ServiceCommunication;
using CalsaTra.ServiceContracts.LoginFlow.AppMessages;

namespace CalsaTra.Infra.LoginFlow
{
    /// <summary>
    /// Sends every login step to the service as a command; the password leaves the app only as
    /// bytes protected with the key shared with the service.
    /// </summary>
    public class LoginFlowAdapter : ILoginFlow
    {
        private readonly IMessagingClient _messagingClient;
        private readonly IDataProtect _dataProtect;

        public LoginFlowAdapter(IMessagingClient messagingClient, IDataProtect dataProtect)
        {
            _messagingClient = messagingClient;
            _dataProtect = dataProtect;
        }

        /// <summary>
        /// The command carries only ProtectedPasswordBytes, produced by running the password
        /// through _dataProtect.Protect, and the SecureString itself is not put on it.
        /// </summary>
        public Task Login(string organizationId, string userName, SecureString password, CancellationToken cancelToken = default)
        {
            return _messagingClient.Command(new LoginCmd
            {
                OrganizationId = organizationId,
                UserName = userName,
                ProtectedPasswordBytes = password.ToProtectedBytes(_dataProtect.Protect)
            }, cancelToken);
        }

        /// <summary>
        /// MapHelper.Map translates the app's MFA type into the service contract enum before the
        /// command is sent.
        /// </summary>
        public Task LoginMfa(string organizationId, string verificationCode, MfaType mfaType, CancellationToken cancelToken = default)
        {
            return _messagingClient.Command(new LoginMfaCmd
            {
                OrganizationId = organizationId,
                VerificationCode = verificationCode,
                MfaType = MapHelper.Map(mfaType)
            }, cancelToken);
        }

        /// <summary>
        /// The command waits for the user to finish in the browser, so it has no deadline.
        /// </summary>
        public Task LoginWith3rdParty(string organizationId, AuthenticationProvider authenticationProvider, CancellationToken cancelToken = default)
        {
            return _messagingClient.Command(new LoginWith3rdPartyCmd
            {
                OrganizationId = organizationId,
                AuthenticationProvider = Map(authenticationProvider)
            }, cancelToken);
        }

        /// <summary>
        /// SendMfaSms and Logout take no cancellation token, so the caller cannot cancel them.
        /// </summary>
        public Task SendMfaSms()
        {
            return _messagingClient.Command(new SendMfaSmsCmd());
        }

        public Task Logout()
        {
            return _messagingClient.Command(new LogoutCmd());
        }

        /// <summary>
        /// Only the five providers listed are mapped. Any other value, including a cast number
        /// outside the enum, throws NotImplementedException, so a new AuthenticationProvider member
        /// needs its own line here before it can be used.
        /// </summary>
        private static ServiceContracts.LoginFlow.AuthenticationProvider Map(AuthenticationProvider provider)
        {
            return provider switch
            {
                AuthenticationProvider.Google => ServiceContracts.LoginFlow.AuthenticationProvider.Google,
                AuthenticationProvider.AzureAd => ServiceContracts.LoginFlow.AuthenticationProvider.AzureAd,
                AuthenticationProvider.Okta => ServiceContracts.LoginFlow.AuthenticationProvider.Okta,
                AuthenticationProvider.OneLogin => ServiceContracts.LoginFlow.AuthenticationProvider.OneLogin,
                AuthenticationProvider.Jumpcloud => ServiceContracts.LoginFlow.AuthenticationProvider.Jumpcloud,
                _ => throw new NotImplementedException($"Could not map {provider}.")
            };
        }
    }
}
