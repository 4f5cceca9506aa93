/*
 * Subscribes once, in its constructor, to the repository's RepositoryInaccessible event, then
 * publishes a RepositoryInaccessibleEvent with the reported path each time it fires.
 */
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Repository;

namespace CalsaTra.Domain.Repository
{
    public class RepositoryInaccessibleEventSource : INeedToBeResolved
    {
        public RepositoryInaccessibleEventSource(IRepository repository, IEvents events)
        {
            repository.RepositoryInaccessible +=
                (_, inaccessiblePath) => events.PublishAndForget(new RepositoryInaccessibleEvent(inaccessiblePath));
        }
    }
}
