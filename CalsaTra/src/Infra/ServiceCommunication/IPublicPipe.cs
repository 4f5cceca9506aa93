/*
 * Contract with a single synchronous check that returns whether the pipe is available.
 */
namespace CalsaTra.Infra.ServiceCommunication
{
    public interface IPublicPipe
    {
        public bool IsAvailable();
    }
}
