/*
 * Implements the domain user and onboarding interfaces as thin wrappers that turn each call into a
 * contract command or query. Each command or query is sent through the one messaging client.
 * Queries return the service's typed reply, and commands return the client's Task. Enum arguments
 * go through MapHelper first.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain2.MfaShared;
using CalsaTra.Domain2.User;
using CalsaTra.Infra.ServiceCommunication;
using CalsaTra.ServiceContracts.User.AppMessages;

namespace CalsaTra.Infra.User
{
    public class UserAdapter : IUser, IOnboarding
    {
        private readonly IMessagingClient _messagingClient;

        public UserAdapter(IMessagingClient messagingClient)
        {
            _messagingClient = messagingClient;
        }

        /// <summary>
        /// Both enums are mapped while the command object is built, before Command is called. This
        /// method is not async, so an unmapped value throws NotImplementedException straight to the
        /// caller instead of through the returned Task.
        /// </summary>
        public Task DisableMfaMethod(
            MfaType mfaType,
            string verificationCode,
            VerificationType verificationType,
            CancellationToken cancellationToken = default)
        {
            return _messagingClient.Command(new DisableMfaMethodCmd
            {
                MfaType = MapHelper.Map(mfaType),
                VerificationCode = verificationCode,
                VerificationType = MapHelper.Map(verificationType)
            }, cancellationToken);
        }

        public Task GetSmsCode(string phoneNumber, CancellationToken cancellationToken = default)
        {
            return _messagingClient.Command(new GetSmsCodeCmd
            {
                PhoneNumber = phoneNumber
            }, cancellationToken);
        }

        /// <summary>
        /// Sends the code as a query and returns the service's list of strings unchanged;
        /// cancellation is handed to the messaging client.
        /// </summary>
        public Task<List<string>> VerifySms(string verificationCode, CancellationToken cancellationToken = default)
        {
            return _messagingClient.Query<VerifySmsQuery, List<string>>(new VerifySmsQuery
            {
                VerificationCode = verificationCode
            }, cancellationToken);
        }

        public Task<string> GetTotpSecret(CancellationToken cancellationToken = default)
        {
            return _messagingClient.Query<GetTotpSecretQuery, string>(
                new GetTotpSecretQuery(), cancellationToken);
        }

        /// <summary>
        /// The secret from GetTotpSecret is sent back with the user's code, so a caller fetches the
        /// secret first and passes it here.
        /// </summary>
        public Task<List<string>> VerifyTotp(string totpSecret, string verificationCode,
            CancellationToken cancellationToken = default)
        {
            return _messagingClient.Query<VerifyTotpQuery, List<string>>(
                new VerifyTotpQuery { TotpSecret = totpSecret, VerificationCode = verificationCode },
                cancellationToken);
        }

        /// <summary>
        /// Takes no cancellation token and sends a parameterless command.
        /// </summary>
        public Task RefreshRemoteSettings()
        {
            return _messagingClient.Command(new RefreshRemoteSettingsCmd());
        }

        /// <summary>
        /// SendVerificationCodeCmd goes through Query rather than Command, so the service's int
        /// reply reaches the caller.
        /// </summary>
        public Task<int> SendVerificationCode(CancellationToken cancellationToken = default)
        {
            return _messagingClient.Query<SendVerificationCodeCmd, int>(new SendVerificationCodeCmd(),
                cancellationToken);
        }

        /// <summary>
        /// The Task returned by Command is discarded, so this returns before the command completes
        /// and its outcome is not observed here. CompletePrivacyPolicy below works the same way.
        /// </summary>
        public void CompleteTos(bool isAgreedTo)
        {
            _messagingClient.Command(new CompleteTosCmd { IsAgreedTo = isAgreedTo });
        }

        public void CompletePrivacyPolicy(bool isAgreedTo)
        {
            _messagingClient.Command(new CompletePrivacyPolicyCmd { IsAgreedTo = isAgreedTo });
        }
    }
}
