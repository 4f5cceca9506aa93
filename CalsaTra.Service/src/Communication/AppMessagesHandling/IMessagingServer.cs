/*
 * Registers async handlers for incoming messages; the second overload ties a query request type to
 * its reply type R.
 */
using CalsaTra.ServiceContracts.Messaging;
using System;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.AppMessagesHandling
{
    public interface IMessagingServer
    {
        void Subscribe<T>(Func<T, Task> handleFunc);

        void Subscribe<T, R>(Func<T, Task<R>> handleFunc) where T : IAppQueryRequest<R>;
    }
}
