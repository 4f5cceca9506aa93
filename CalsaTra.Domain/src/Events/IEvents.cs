/*
 * Event bus contract: asynchronous publishing, optionally ignoring exceptions, plus subscriber
 * registration and removal.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain.Events
{
    public interface IEvents
    {
        Task Publish(object message, bool ignoreExceptions = false);
        void Subscribe(IListen subscriber);
        void Unsubscribe(IListen subscriber);
    }
}
