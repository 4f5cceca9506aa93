/*
 * Contract for registering an async handler per message type T, and for async disposal.
 */
using System;
using System.Threading.Tasks;

namespace CalsaTra.Infra.EventsFromService;

public interface IMessagingServer
{
    void Subscribe<T>(Func<T, Task> handleFunc);
    Task Dispose();
}
