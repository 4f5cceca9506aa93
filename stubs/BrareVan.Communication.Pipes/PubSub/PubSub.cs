// Replacement for the maker's named-pipe library: only the members this repository calls.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BrareVan.Communication.Pipes.PubSub
{
    /// <summary>Request/reply with the peer pipe, and the handlers this process answers with.</summary>
    public interface IQuery
    {
        Task<TRes> Query<TReq, TRes>(TReq message, QueryOptions options, CancellationToken ct);

        /// <summary>False when the request type already has a handler; the first one stays.</summary>
        bool TryRegister<TReq, TRes>(Func<TReq, Task<TRes>> handler);
    }

    /// <summary>One-way messages to every client pipe named at registration.</summary>
    public interface IEventSource
    {
        Task Publish<T>(T message, CancellationToken ct);
    }

    /// <summary>Receives the messages other processes publish to this process's pipe.</summary>
    public interface IEventTarget
    {
        void Subscribe<T>(Func<T, Task> handler);
    }

    public interface ICommandTarget;

    public sealed record QueryOptions(TimeSpan Timeout);
}
