using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Domain.User
{
    /// <summary>
    /// Waits for the exchange token the provider's page hands back after a third-party sign-in.
    /// </summary>
    public interface IOAuthExchangeTokenReceiver
    {
        Task<string> Receive(CancellationToken cancellationToken);
    }
}
