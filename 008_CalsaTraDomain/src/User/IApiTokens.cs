using System.Threading.Tasks;

namespace CalsaTra.Domain.User
{
    public interface IApiTokens
    {
        /// <summary>
        /// False when no tokens are stored.
        /// </summary>
        Task<bool> LoadFromRepository();
    }
}
