using BrareVan.Communication.Pipes;
using BrareVan.Communication.Pipes.Client;
using BrareVan.Communication.Pipes.Encryption;
using BrareVan.Communication.Pipes.PubSub;
using BrareVan.Communication.Pipes.Server;
using Microsoft.Extensions.Logging.Abstractions;

namespace CalsaTra.Service.Tests
{
    /// <summary>One end of the pipe conversation, built from the pipe library: it serves its own pipe name and calls the peer's.</summary>
    internal sealed record PipeEnd(KeyStorage Keys, ClientStreamPool Pool, PipeEndpoint Endpoint, NamedPipeServer Server, PipeHost Host)
    {
        public static PipeEnd Make(PipePublicName own, PipePublicName peer)
        {
            var keys = new KeyStorage();
            var pool = new ClientStreamPool(keys, NullLoggerFactory.Instance);
            var endpoint = new PipeEndpoint(new[] { peer }, pool, NullLoggerFactory.Instance);
            var server = new NamedPipeServer(own);
            return new PipeEnd(keys, pool, endpoint, server, new PipeHost(server, endpoint, keys, NullLoggerFactory.Instance));
        }
    }
}
