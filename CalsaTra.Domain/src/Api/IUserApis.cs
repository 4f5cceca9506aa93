using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Api
{
    /// <summary>
    /// Fetches the signed-in user's profile.
    /// </summary>
    public interface IUserInfoApi
    {
        Task<UserInfo> GetCurrentUser(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Fetches the user's VPN service credentials.
    /// </summary>
    public interface IServiceCredentialsApi
    {
        Task<ServiceCredentials> GetServicesCredentials(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Fetches the settings the organisation sets centrally, with an expiry.
    /// </summary>
    public interface IUserCentralizedSettingsApi
    {
        Task<Expiring<UserCentralizedSettings>> Get(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Fetches the user's services with their expiry dates.
    /// </summary>
    public interface IUserServicesApi
    {
        Task<Expiring<List<UserService>>> GetUserServices(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Requests a one-time code for verifying the signed-in user.
    /// </summary>
    public interface IUserVerificationApi
    {
        /// <summary>
        /// Has the server e-mail the user a one-time code.
        /// </summary>
        Task SendVerificationCode();
    }

    /// <summary>
    /// Fetches the tokens for push notifications for one app user.
    /// </summary>
    public interface INotificationsApi
    {
        Task<NotificationTokens> GetNotificationTokens(string appUserUid, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Reads, sets and removes the smart access DNS name of a device.
    /// </summary>
    public interface ISmartAccessApi
    {
        Task<SmartAccessInfo> GetSmartAccessDnsName(string deviceId, CancellationToken cancellationToken = default);
        Task<SmartAccessInfo> SetSmartAccessDnsName(string deviceId, string smartAccessName, CancellationToken cancellationToken = default);
        Task DeleteSmartAccessDnsName(string deviceId, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Registers the ValsaLia tunnel public key for the current user.
    /// </summary>
    public interface IValsaLiaApi
    {
        Task UploadValsaLiaPublicKey(string publicKey, CancellationToken cancellationToken = default);
    }
}
