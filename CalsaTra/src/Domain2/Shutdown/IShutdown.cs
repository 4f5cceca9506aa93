/*
 * Contract for shutting down, taking a string that names the caller.
 */
namespace CalsaTra.Domain2.Shutdown
{
    public interface IShutdown
    {
        void Shutdown(string caller);
    }
}
