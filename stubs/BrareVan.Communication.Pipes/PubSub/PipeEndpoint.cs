// Replacement for the maker's named-pipe library: only the members this repository calls.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using BrareVan.Communication.Pipes.Client;

namespace BrareVan.Communication.Pipes.PubSub
{
    /// <summary>
    /// Sends queries to the first peer pipe and events to all of them; answers the queries and
    /// events that arrive on this process's own pipe. Events run one after another, in arrival
    /// order, after the sender has been answered.
    /// </summary>
    public sealed class PipeEndpoint(PipePublicName[] peers, ClientStreamPool pool, ILoggerFactory loggerFactory)
        : IQuery, IEventSource, IEventTarget, ICommandTarget
    {
        private readonly ILogger _log = loggerFactory.CreateLogger(nameof(PipeEndpoint));
        private readonly ConcurrentDictionary<string, Func<JsonElement, Task<JsonElement>>> _queryHandlers = new();
        private readonly ConcurrentDictionary<string, Func<JsonElement, Task>> _eventHandlers = new();
        private Task _eventQueue = Task.CompletedTask;

        public async Task<TRes> Query<TReq, TRes>(TReq message, QueryOptions options, CancellationToken ct)
        {
            var request = ToRequest(Wire.Query, message);
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
            timeout.CancelAfter(options.Timeout);
            Envelope reply;
            try
            {
                reply = await pool.SendAsync(peers[0], request, ClientStreamPool.ConnectTimeoutMs, timeout.Token);
            }
            catch (OperationCanceledException e) when (ct.IsCancellationRequested)
            {
                throw new PipeOperationException($"Query {request.Type} was cancelled.", e);
            }
            catch (OperationCanceledException)
            {
                throw new PipeTimeoutException($"Query {request.Type} got no reply within {options.Timeout}.");
            }
            catch (IOException e)
            {
                throw new PipeInvalidOperationException($"Pipe {peers[0]} closed during query {request.Type}.", e);
            }

            return reply.Kind switch
            {
                Wire.Reply => reply.Body.Value.Deserialize<TRes>(Wire.Options),
                Wire.NoHandler => throw new PipeInvalidOperationException($"No handler for {request.Type}"),
                _ => throw new PipeServerException(reply.Body?.GetString())
            };
        }

        public bool TryRegister<TReq, TRes>(Func<TReq, Task<TRes>> handler) =>
            _queryHandlers.TryAdd(Wire.TypeName(typeof(TReq)),
                async body => Wire.ToBody(await handler(body.Deserialize<TReq>(Wire.Options)), typeof(TRes)));

        /// <summary>A client that cannot be reached is skipped.</summary>
        public Task Publish<T>(T message, CancellationToken ct)
        {
            var request = ToRequest(Wire.Event, message);
            return Task.WhenAll(peers.Select(async peer =>
            {
                try
                {
                    await pool.SendAsync(peer, request, 0, ct);
                }
                catch (Exception e)
                {
                    _log.LogDebug("Skipped {Type} for {Pipe}: {Error}", request.Type, peer, e.Message);
                }
            }));
        }

        public void Subscribe<T>(Func<T, Task> handler)
        {
            Func<JsonElement, Task> run = async body =>
            {
                try
                {
                    await handler(body.Deserialize<T>(Wire.Options));
                }
                catch (Exception e)
                {
                    _log.LogWarning(e, "Handler of {Type} failed.", typeof(T));
                }
            };
            _eventHandlers.AddOrUpdate(Wire.TypeName(typeof(T)), run, (_, earlier) => async body => { await earlier(body); await run(body); });
        }

        internal async Task<Envelope> HandleAsync(Envelope request)
        {
            if (request.Kind == Wire.Event)
            {
                if (_eventHandlers.TryGetValue(request.Type, out var run))
                {
                    lock (_eventHandlers)
                    {
                        _eventQueue = _eventQueue.ContinueWith(_ => run(request.Body.Value), TaskScheduler.Default).Unwrap();
                    }
                }

                return new Envelope(Wire.Reply);
            }

            if (!_queryHandlers.TryGetValue(request.Type, out var queryHandler))
            {
                return new Envelope(Wire.NoHandler);
            }

            try
            {
                return new Envelope(Wire.Reply, Body: await queryHandler(request.Body.Value));
            }
            catch (Exception e)
            {
                _log.LogDebug(e, "Handler of {Type} failed.", request.Type);
                return new Envelope(Wire.Error, Body: Wire.ToBody($"{e.GetType().Name}: {e.Message}", typeof(string)));
            }
        }

        private static Envelope ToRequest<T>(string kind, T message)
        {
            var type = message?.GetType() ?? typeof(T);
            return new Envelope(kind, Wire.TypeName(type), Wire.ToBody(message, type));
        }
    }
}
