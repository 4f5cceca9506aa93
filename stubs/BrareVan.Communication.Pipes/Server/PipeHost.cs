// Replacement for the maker's named-pipe library: only the members this repository calls.
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using BrareVan.Communication.Pipes.Encryption;
using BrareVan.Communication.Pipes.PubSub;

namespace BrareVan.Communication.Pipes.Server
{
    /// <summary>The pipe this process serves.</summary>
    public sealed class NamedPipeServer(PipePublicName pipePublicName)
    {
        public string Name { get; } = pipePublicName.Name;
    }

    /// <summary>Accepts connections on the own pipe and answers each connection's frames in order.</summary>
    public sealed class PipeHost(NamedPipeServer server, PipeEndpoint endpoint, KeyStorage keyStorage, ILoggerFactory loggerFactory)
    {
        private readonly ILogger _log = loggerFactory.CreateLogger(nameof(PipeHost));

        /// <summary>Serves the pipe until ct is cancelled; the open connections close then too.</summary>
        public async Task ExecuteAsync(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                var pipe = new NamedPipeServerStream(server.Name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                try
                {
                    await pipe.WaitForConnectionAsync(ct);
                }
                catch (OperationCanceledException)
                {
                    pipe.Dispose();
                    return;
                }

                _ = ServeAsync(new PipeConnection(pipe), ct);
            }
        }

        private async Task ServeAsync(PipeConnection connection, CancellationToken ct)
        {
            using (connection)
            {
                try
                {
                    await connection.HandshakeAsync(keyStorage, false, ct);
                    while (await Wire.ReadAsync(connection.Pipe, ct) is { } request)
                    {
                        await Wire.WriteAsync(connection.Pipe, await endpoint.HandleAsync(request), ct);
                    }
                }
                catch (Exception e)
                {
                    _log.LogDebug(e, "Connection to pipe {Pipe} of process {Pid} ended.", server.Name, connection.ForeignProcessId);
                }
            }
        }
    }
}
