/*
 * Synchronous shutdown request that takes a caller string.
 */
namespace CalsaTra.Domain.Shutdown
{
    public interface IShutdown
    {
        void Shutdown(string caller);
    }
}
