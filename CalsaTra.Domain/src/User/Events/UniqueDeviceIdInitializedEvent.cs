/*
 * Event carrying the unique device ID; the value is fixed at construction.
 */
namespace CalsaTra.Domain.User.Events
{
    public class UniqueDeviceIdInitializedEvent
    {
        public string UniqueDeviceId { get; }

        public UniqueDeviceIdInitializedEvent(string uniqueDeviceId)
        {
            UniqueDeviceId = uniqueDeviceId;
        }
    }
}
