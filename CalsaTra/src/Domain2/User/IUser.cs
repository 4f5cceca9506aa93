/*
 * Contract for account calls: disabling an MFA method, SMS and TOTP enrollment, refreshing remote
 * settings and sending a verification code. Every call except RefreshRemoteSettings takes an
 * optional cancellation token.
 */
using CalsaTra.Domain2.MfaShared;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Domain2.User
{
    public enum VerificationType
    {
        EmailCode,
        Password
    }

    public interface IUser
    {
        Task DisableMfaMethod(MfaType mfaType, string verificationCode, VerificationType verificationType,
            CancellationToken cancellationToken = default);

        Task GetSmsCode(string phoneNumber, CancellationToken cancellationToken = default);
        Task<List<string>> VerifySms(string verificationCode, CancellationToken cancellationToken = default);

        Task<string> GetTotpSecret(CancellationToken cancellationToken = default);
        /// <summary>
        /// The secret is passed back in with the code, so callers must keep the value from
        /// GetTotpSecret until they verify.
        /// </summary>
        Task<List<string>> VerifyTotp(string totpSecret, string verificationCode, CancellationToken cancellationToken = default);

        Task RefreshRemoteSettings();

        Task<int> SendVerificationCode(CancellationToken cancellationToken = default);
    }
}
