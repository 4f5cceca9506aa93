/*
 * Tells clients that the repository files could not be accessed, sending the domain event's list
 * of file names in the contract message.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Repository;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.ServiceContracts.Repository;
using RepositoryInaccessibleEvent = CalsaTra.Domain.Repository.RepositoryInaccessibleEvent;

namespace CalsaTra.Service.Communication.Repository.EventsAdapters
{
    public class RepositoryInaccessibleEventAdapter : ServiceMessageAdapterBase, IListen<RepositoryInaccessibleEvent>
    {
        public RepositoryInaccessibleEventAdapter(IMessagingClient clientCommunication) : base(clientCommunication)
        {
        }

        public Task Handle(RepositoryInaccessibleEvent e)
        {
            // The alias above makes the bare RepositoryInaccessibleEvent the domain type, so the
            // contract one is written in full.
            return Send(new ServiceContracts.Repository.RepositoryInaccessibleEvent
            {
                FullFileNames = e.FullFileNames
            });
        }
    }
}
