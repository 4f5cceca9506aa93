/*
 * Declares asynchronous calls for the current user's data and account settings: the user, service
 * credentials, notification tokens, remote settings, services, TOTP and SMS MFA enrolment,
 * disabling an MFA method, per-device smart access DNS names, and uploading a public key. Remote
 * settings, services and MFA configuration come wrapped in Expiring.
 */
using CalsaTra.Domain.Api.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Api
{
    public interface IB2BUserApi
    {
        Task<UserInfo> GetCurrentUser(CancellationToken cancellationToken = default);

        Task<ServiceCredentials> GetServicesCredentials(CancellationToken cancellationToken = default);

        /// <summary>
        /// GetNotificationTokens is the only member without a cancellation token.
        /// </summary>
        Task<NotificationTokens> GetNotificationTokens(string appUserUid);

        Task<Expiring<UserRemoteSettings>> GetUserRemoteSettings(CancellationToken cancellationToken = default);

        Task<Expiring<List<UserService>>> GetUserServices(CancellationToken cancellationToken = default);

        Task<string> GetTotpSecret(CancellationToken cancellationToken = default);
        
        /// <summary>
        /// VerifyTotp and VerifySms both return a list of strings, and the interface does not say
        /// what those entries hold.
        /// </summary>
        Task<List<string>> VerifyTotp(string totpSecret, string verificationCode, CancellationToken cancellationToken = default);

        Task<Expiring<List<MfaConfigurationItem>>> GetMfaConfiguration(CancellationToken cancellationToken = default);

        Task DisableMfaMethod(MfaType mfaType, CancellationToken cancellationToken = default);

        Task GetSmsCode(string phoneNumber, CancellationToken cancellationToken = default);

        Task<List<string>> VerifySms(string verificationCode, CancellationToken cancellationToken = default);

        /// <summary>
        /// The get, set and delete smart access calls are all keyed by deviceId, and set also takes
        /// a deviceName.
        /// </summary>
        Task<SmartAccessInfo> GetSmartAccessDnsName(string deviceId, CancellationToken cancellationToken = default);

        Task<SmartAccessInfo> SetSmartAccessDnsName(string deviceId, string deviceName, CancellationToken cancellationToken = default);

        Task DeleteSmartAccessDnsName(string deviceId, CancellationToken cancellationToken = default);
        
        Task UploadValsaLiaPublicKey(string publicKey, CancellationToken cancellationToken = default);
    }
}
