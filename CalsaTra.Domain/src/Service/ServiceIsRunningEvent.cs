/*
 * Two empty marker events whose types alone report the service state.
 */
namespace CalsaTra.Domain.Service
{
    public class ServiceIsRunningEvent
    {
    }

    public class ServiceNotRunningEvent
    {
    }
}
