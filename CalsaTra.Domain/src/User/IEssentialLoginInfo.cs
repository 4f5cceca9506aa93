using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Domain.User
{
    /// <summary>
    /// Data a session needs: fetched at sign-in, read back from storage when a session is
    /// restored. High-priority infos load before the others.
    /// </summary>
    public interface IEssentialLoginInfo
    {
        bool IsHighPriority { get; }
        Task LoadFromApi(CancellationToken cancelToken);
        Task<bool> LoadFromRepository();
    }
}
