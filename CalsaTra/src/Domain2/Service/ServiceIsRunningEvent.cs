/*
 * Event with no data whose type alone signals that the service runs.
 */
namespace CalsaTra.Domain2.Service;

public class ServiceIsRunningEvent
{
}
