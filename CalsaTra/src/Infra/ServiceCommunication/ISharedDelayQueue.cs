/*
 * Contract pairing an awaitable Delay with ContinueAll, which is synchronous.
 */
using System.Threading.Tasks;

namespace CalsaTra.Infra.ServiceCommunication;

public interface ISharedDelayQueue
{
    Task Delay();
    void ContinueAll();
}
