/*
 * Listens for user identifier changes and republishes them as a combined user-and-device id event.
 * The handler hashes the new identifier, appends the current device id, and publishes the result
 * inside SyncTask.Run.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Domain.DeviceId;
using CalsaTra.Common.Domain.Events;

namespace CalsaTra.Domain.User
{
    public class Uid : IListen<Events.UserInfoIdentifierChangedEvent>
    {
        private readonly IEvents _events;
        private readonly IDeviceId _deviceId;

        public Uid(IEvents events, IDeviceId deviceId)
        {
            _events = events;
            _deviceId = deviceId;   
        }

        public Task Handle(Events.UserInfoIdentifierChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                _events.PublishAndForget(new Events.UniqueUserAndDeviceIdChangedEvent(GetUniqueUserAndDeviceId(e.Identifier.GetHashCode())));
            });
        }

        private string GetUniqueUserAndDeviceId(int userHash)
        {
            // Hash 42 with device id abc gives 42-abc; a negative hash gives -42-abc.
            return $"{userHash}-{_deviceId.Get()}";
        }
    }
}
