/*
 * Event reporting a service failure together with whether the service is running.
 */
namespace CalsaTra.Domain2.Service;

public class ServiceFailureEvent
{
    public ServiceFailureEvent(bool isServiceRunning)
    {
        IsServiceRunning = isServiceRunning;
    }
        
    public bool IsServiceRunning { get; }
}
