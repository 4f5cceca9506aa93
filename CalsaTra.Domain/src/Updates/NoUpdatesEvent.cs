/*
 * Marker event published when no update is pending; it carries no data.
 */
namespace CalsaTra.Domain.Updates
{
    public class NoUpdatesEvent
    {
        public NoUpdatesEvent() { }
    }
}
