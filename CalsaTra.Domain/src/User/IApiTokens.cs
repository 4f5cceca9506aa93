using System.Threading.Tasks;

namespace CalsaTra.Domain.User
{
    /// <summary>
    /// API tokens of the signed-in user, loadable from storage.
    /// </summary>
    public interface IApiTokens
    {
        /// <summary>
        /// False when no tokens are stored.
        /// </summary>
        Task<bool> LoadFromRepository();
    }
}
