/*
 * Declares an awaitable contract that yields a private key and a public key as strings.
 */
using System.Threading.Tasks;

namespace CalsaTra.Infrastructure.Vpn
{
    public interface IValsaLiaKeyGenerator
    {
        Task<(string privateKey, string publicKey)> GenerateKeys();
    }
}
