/*
 * Immutable event carrying the combined user-and-device id string, set once through its
 * constructor.
 */
namespace CalsaTra.Domain.User.Events
{
    public class UniqueUserAndDeviceIdChangedEvent
    {
        public string UserAndUniqueDeviceId { get; }
        
        public UniqueUserAndDeviceIdChangedEvent(string uniqueUserAndDeviceId) => UserAndUniqueDeviceId = uniqueUserAndDeviceId;
    }
}
