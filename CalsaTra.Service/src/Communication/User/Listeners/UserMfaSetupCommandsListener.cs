/*
 * Serves the app's MFA setup requests: disabling a method, getting and verifying SMS codes,
 * getting and verifying TOTP secrets, and sending a verification code. Each handler forwards to
 * the SMS API, the TOTP API, the user or the verification service through RunOnMainThread. That
 * way calls run on the main thread, are logged, and domain errors reach the app as contract
 * exceptions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.User;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.User.AppMessages;

namespace CalsaTra.Service.Communication.User.Listeners
{
    public class UserMfaSetupCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly IMfaEnableSmsApi _authMfaSmsApi;
        private readonly IMfaEnableTotpApi _authMfaTotpApi;
        private readonly CalsaTra.Domain.User.IUser _user;
        private readonly IUserVerification _userVerification;

        public UserMfaSetupCommandsListener(
            IMfaEnableSmsApi authMfaSmsApi,
            IMfaEnableTotpApi authMfaTotpApi,
            CalsaTra.Domain.User.IUser user,
            IUserVerification userVerification,
            IMainThread mainThread,
            ILog log,
            IMessagingServer messagingServer)
            : base(mainThread, log, messagingServer)
        {
            _authMfaSmsApi = authMfaSmsApi;
            _authMfaTotpApi = authMfaTotpApi;
            _user = user;
            _userVerification = userVerification;
        }

        /// <summary>
        /// Both enums are converted inside the main-thread call. An unmapped type throws
        /// NotImplementedException, which LogException treats as a non-domain error: it is logged
        /// at error level and rethrown.
        /// </summary>
        public Task DisableMfaMethod(DisableMfaMethodCmd cmd)
            => RunOnMainThread(() =>
                _user.DisableMfaMethod(MapHelper.Map(cmd.MfaType), cmd.VerificationCode, MapHelper.Map(cmd.VerificationType)));

        public Task GetSmsCode(GetSmsCodeCmd cmd) => RunOnMainThread(() => _authMfaSmsApi.GetSmsCode(cmd.PhoneNumber));

        public Task<List<string>> VerifySms(VerifySmsQuery qry)
            => RunOnMainThread(() => _user.VerifySms(qry.VerificationCode));

        public Task<string> GetTotpSecret(GetTotpSecretQuery qry)
            => RunOnMainThread(() => _authMfaTotpApi.GetTotpSecret());

        public Task<List<string>> VerifyTotp(VerifyTotpQuery qry)
            => RunOnMainThread(() => _user.VerifyTotp(qry.TotpSecret, qry.VerificationCode));

        /// <summary>
        /// The reply is the int the verification service returns; no field of the command is read.
        /// </summary>
        public Task<int> SendVerificationCode(SendVerificationCodeCmd cmd)
            => RunOnMainThread(() => _userVerification.SendVerificationCode());

        /// <summary>
        /// Queries use the two-argument form, whose second type is the reply sent back to the app.
        /// Commands have no reply.
        /// </summary>
        protected override void Subscribe(IMessagingServer messaging)
        {
            messaging.Subscribe<DisableMfaMethodCmd>(DisableMfaMethod);
            messaging.Subscribe<GetSmsCodeCmd>(GetSmsCode);
            messaging.Subscribe<VerifySmsQuery, List<string>>(VerifySms);
            messaging.Subscribe<GetTotpSecretQuery, string>(GetTotpSecret);
            messaging.Subscribe<VerifyTotpQuery, List<string>>(VerifyTotp);
            messaging.Subscribe<SendVerificationCodeCmd, int>(SendVerificationCode);
        }
    }
}
