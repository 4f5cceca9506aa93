/*
 * Base for classes that turn one service message type into one app event. The constructor
 * subscribes to TSource on the messaging server. Each message received is converted by the
 * subclass's Make and published on the app bus without awaiting handlers.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Events;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.Infra.EventsFromService
{
    public abstract class EventMapperBase<TSource, TResult> : INeedToBeResolved
        where TSource : IServiceMessage
    {
        private readonly IEvents _events;

        protected abstract TResult Make(TSource source);

        protected EventMapperBase(IEvents events, IMessagingServer serviceEvents)
        {
            _events = events;
            // Subscription happens during construction, so a mapper works as soon as it is
            // created, before the derived constructor body runs.
            serviceEvents.Subscribe<TSource>(OnSubscribedEvent);
        }

        /// <summary>
        /// Virtual, so a subclass can change how a message is handled.
        /// </summary>
        protected virtual Task OnSubscribedEvent(TSource msg) => SyncTask.Run(() => _events.PublishAndForget(Make(msg)));
    }
}
