/*
 * Declares a cancellable fetch of the user's remote settings, returned wrapped in an Expiring
 * value.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Api
{
    public interface IUserRemoteSettingsApi
    {
        Task<Expiring<UserRemoteSettings>> GetUserRemoteSettings(CancellationToken cancellationToken = default(CancellationToken));
    }
}
