/*
 * Contract with synchronous Start and Stop calls and no return values.
 */
namespace CalsaTra.Infra.ServiceCommunication
{
    public interface IServiceMonitor
    {
        void Start();
        void Stop();
    }
}
