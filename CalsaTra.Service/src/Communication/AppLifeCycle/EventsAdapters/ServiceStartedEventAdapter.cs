/*
 * Sends ServiceStartedEvent to clients once, on the first AppSupportabilityInfoChangedEvent
 * handled; every later event returns without sending, and the event's contents are never read.
 */
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.AppVersioning;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.ServiceContracts.AppLifecycle;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.AppLifeCycle.EventsAdapters
{
    public class ServiceStartedEventAdapter : ServiceMessageAdapterBase, IListen<AppSupportabilityInfoChangedEvent>
    {
        public ServiceStartedEventAdapter(IMessagingClient clientCommunication) : base(clientCommunication)
        {
        }


        /// <summary>
        /// Starts false and is only ever set to true, so it is never reset for the life of this
        /// adapter.
        /// </summary>
        private bool _alreadySent = false;
        public Task Handle(AppSupportabilityInfoChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                if (_alreadySent)
                {
                    return;
                }

                Send(new ServiceStartedEvent());

                _alreadySent = true;
            });
        }
    }
}
