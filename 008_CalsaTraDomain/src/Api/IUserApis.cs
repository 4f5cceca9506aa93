using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Api
{
    public interface IUserInfoApi
    {
        Task<UserInfo> GetCurrentUser(CancellationToken cancellationToken = default);
    }

    public interface IServiceCredentialsApi
    {
        Task<ServiceCredentials> GetServicesCredentials(CancellationToken cancellationToken = default);
    }

    public interface IUserCentralizedSettingsApi
    {
        Task<Expiring<UserCentralizedSettings>> Get(CancellationToken cancellationToken = default);
    }

    public interface IUserServicesApi
    {
        Task<Expiring<List<UserService>>> GetUserServices(CancellationToken cancellationToken = default);
    }

    public interface IUserVerificationApi
    {
        /// <summary>
        /// Has the server e-mail the user a one-time code.
        /// </summary>
        Task SendVerificationCode();
    }

    public interface INotificationsApi
    {
        Task<NotificationTokens> GetNotificationTokens(string appUserUid, CancellationToken cancellationToken = default);
    }

    public interface ISmartAccessApi
    {
        Task<SmartAccessInfo> GetSmartAccessDnsName(string deviceId, CancellationToken cancellationToken = default);
        Task<SmartAccessInfo> SetSmartAccessDnsName(string deviceId, string smartAccessName, CancellationToken cancellationToken = default);
        Task DeleteSmartAccessDnsName(string deviceId, CancellationToken cancellationToken = default);
    }

    public interface IValsaLiaApi
    {
        Task UploadValsaLiaPublicKey(string publicKey, CancellationToken cancellationToken = default);
    }
}
