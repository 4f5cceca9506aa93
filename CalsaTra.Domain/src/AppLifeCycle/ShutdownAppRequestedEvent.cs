/*
 * Marker event type with no payload; the type alone carries the meaning.
 */
namespace CalsaTra.Domain.AppLifeCycle
{
    public class ShutdownAppRequestedEvent
    {
    }
}
