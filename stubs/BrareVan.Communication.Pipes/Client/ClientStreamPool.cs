// Replacement for the maker's named-pipe library: only the members this repository calls.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using BrareVan.Communication.Pipes.Encryption;

namespace BrareVan.Communication.Pipes.Client
{
    public interface IClientStreamPool
    {
        /// <summary>
        /// A newly connected stream to the pipe (so its ForeignProcessId is the current one), or
        /// null when the pipe cannot be reached. Disposing the lease pools the stream.
        /// </summary>
        ClientStreamLease TryEnter(PipePublicName pipePublicName);
    }

    public sealed record PipeConnected(PipeConnection Stream);

    /// <summary>One stream, held alone. A lease disposed while IsBroken is set closes its stream.</summary>
    public sealed class ClientStreamLease(PipeConnection connection, ConcurrentBag<PipeConnection> idle, bool isReused) : IDisposable
    {
        public PipeConnected PipeConnected { get; } = new(connection);

        internal bool IsReused { get; } = isReused;

        internal bool IsBroken { get; set; }

        public void Dispose()
        {
            if (IsBroken)
            {
                connection.Dispose();
            }
            else
            {
                idle.Add(connection);
            }
        }
    }

    /// <summary>Keeps the idle connected streams per pipe name.</summary>
    public sealed class ClientStreamPool(KeyStorage keyStorage, ILoggerFactory loggerFactory) : IClientStreamPool
    {
        internal const int ConnectTimeoutMs = 1000;
        private readonly ConcurrentDictionary<string, ConcurrentBag<PipeConnection>> _idle = new();
        private readonly ILogger _log = loggerFactory.CreateLogger(nameof(ClientStreamPool));

        public ClientStreamLease TryEnter(PipePublicName pipePublicName)
        {
            try
            {
                return Task.Run(() => EnterAsync(pipePublicName, ConnectTimeoutMs, false, CancellationToken.None)).GetAwaiter().GetResult();
            }
            catch (PipeInvalidOperationException e)
            {
                _log.LogWarning(e, "Cannot enter pipe {Pipe}.", pipePublicName);
                return null;
            }
        }

        internal async Task<ClientStreamLease> EnterAsync(PipePublicName pipePublicName, int connectTimeoutMs, bool mayReuse, CancellationToken ct)
        {
            var idle = _idle.GetOrAdd(pipePublicName.Name, _ => new ConcurrentBag<PipeConnection>());
            if (mayReuse && idle.TryTake(out var pooled))
            {
                return new ClientStreamLease(pooled, idle, true);
            }

            var pipe = new NamedPipeClientStream(".", pipePublicName.Name, PipeDirection.InOut, PipeOptions.Asynchronous);
            var connection = new PipeConnection(pipe);
            try
            {
                await pipe.ConnectAsync(connectTimeoutMs, ct);
                await connection.HandshakeAsync(keyStorage, true, ct);
                return new ClientStreamLease(connection, idle, false);
            }
            catch (Exception e) when (!ct.IsCancellationRequested)
            {
                connection.Dispose();
                throw new PipeInvalidOperationException($"Pipe {pipePublicName} is not available.", e);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Sends one frame and returns the answer. A pooled stream whose other side has gone away
        /// is dropped and the frame goes on another one.
        /// </summary>
        internal async Task<Envelope> SendAsync(PipePublicName pipePublicName, Envelope request, int connectTimeoutMs, CancellationToken ct)
        {
            while (true)
            {
                using var lease = await EnterAsync(pipePublicName, connectTimeoutMs, true, ct);
                lease.IsBroken = true;
                try
                {
                    var reply = await lease.PipeConnected.Stream.ExchangeAsync(request, ct);
                    lease.IsBroken = false;
                    return reply;
                }
                catch (IOException e) when (lease.IsReused)
                {
                    _log.LogDebug(e, "Dropped a closed stream of pipe {Pipe}.", pipePublicName);
                }
            }
        }
    }
}
