/*
 * Connects the repository's inaccessible notification to the event broker. It publishes a
 * RepositoryInaccessibleEvent carrying the path, fire-and-forget, with handler exceptions ignored.
 */
using CalsaTra.Domain.Events;
using CalsaTra.Common.Domain.Repository;
using CalsaTra.Common.Domain.Boot;

namespace CalsaTra.Domain.Repository
{
    public class RepositoryInaccessibleEventAdapter : INeedToBeResolved
    {
        public RepositoryInaccessibleEventAdapter(IRepository repository, IEvents events)
        {
            repository.RepositoryInaccessible += (sender, inaccessiblePath) =>
            {
                events.PublishAndForget(new RepositoryInaccessibleEvent(inaccessiblePath));
            };
        }
    }
}
