/*
 * Base for mappers from an incoming app message TSource to a domain event TResult. Its constructor
 * subscribes OnSubscribedEvent on the messaging server, so each received TSource goes through the
 * subclass's Make and is published on IEvents; Map applies the same Make to a message passed in
 * directly.
 */
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Events;
using CalsaTra.ServiceContracts.Messaging;
using System;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.AppMessagesHandling
{
    public abstract class AppMessageMapperBase<TSource, TResult> : INeedToBeResolved where TSource : IAppMessage
    {
        private readonly IEvents _events;

        protected AppMessageMapperBase(IEvents events, IMessagingServer messagingServer)
        {
            _events = events;
            messagingServer.Subscribe<TSource>(OnSubscribedEvent);
        }

        public object Map(IAppMessage source)
        {
            // A message of any other type throws ArgumentException rather than reaching Make.
            if (!(source is TSource input))
            {
                throw new ArgumentException($"Expected message of type {typeof(TSource)} but get {source.GetType()}");
            }

            return Make(input);
        }

        protected abstract TResult Make(TSource source);

        protected virtual Task OnSubscribedEvent(TSource msg)
        {
            return SyncTask.Run(() => { _events.PublishAndForget(Make(msg)); });
        }
    }
}
