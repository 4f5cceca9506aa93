using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.ApiNotify
{
    /// <summary>
    /// The connection that receives the server's push notifications.
    /// </summary>
    public interface IApiNotificationsService
    {
        Task StartListening(NotificationTokens notificationTokens, string clientId, CancellationToken cancellationToken);
        Task Stop();
    }
}
