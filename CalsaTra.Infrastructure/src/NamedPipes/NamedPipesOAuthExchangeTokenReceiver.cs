/*
 * Receives one OAuth exchange token as a single text line over a named pipe. Receive runs the
 * server work on the thread pool, and CreateServerAndWaitForResult creates a mutually
 * authenticated pipe server and waits for one client. Read then returns the first line that client
 * sends. Each call creates and disposes its own pipe server, and cancellation is observed both
 * while waiting for the connection and while reading.
 */
using System;
using System.IO;
using CalsaTra.Common.Domain.Log;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using CalsaTra.Domain.User;

#nullable enable
namespace CalsaTra.Infrastructure.NamedPipes
{
    public class NamedPipesOAuthExchangeTokenReceiver : IOAuthExchangeTokenReceiver
    {
        private readonly ILog _log;
        private readonly string _namedPipeServerEndpoint;

        // No support for polling so we have to run this on thread pool in order to cancel
        // https://blogs.msdn.microsoft.com/pfxteam/2012/10/05/how-do-i-cancel-non-cancelable-async-operations/
        public async Task<string?> Receive(CancellationToken cancellationToken)
        {
            // The token given to Task.Run only stops the work if it is already cancelled before it
            // starts; the inner method observes it afterwards.
            return await Task.Run(() => CreateServerAndWaitForResult(cancellationToken), cancellationToken);
        }

        public NamedPipesOAuthExchangeTokenReceiver(ILog log, string namedPipeServerEndpoint)
        {
            _log = log;
            _namedPipeServerEndpoint = namedPipeServerEndpoint;
        }

        private async Task<string?> CreateServerAndWaitForResult(CancellationToken cancellationToken)
        {
            var ipSecurity = new MutuallyAuthenticatedPipeSecurity();

            // One server instance means a second listener with the same name cannot be created
            // while this one is open; message mode and 5000-byte in and out buffers are used.
            using var pipeServer = new NamedPipeServerStream(_namedPipeServerEndpoint,
                PipeDirection.InOut,
                1,
                PipeTransmissionMode.Message,
                PipeOptions.Asynchronous,
                5000,
                5000,
                ipSecurity);

            await pipeServer.WaitForConnectionAsync(cancellationToken);
            return Read(pipeServer, cancellationToken);
        }

        private string? Read(Stream stream, CancellationToken cancellationToken)
        {
            using var sr = new StreamReader(stream);
            // ReadLine on the stream is blocking and takes no token, so closing the reader on
            // cancellation is what unblocks it.
            cancellationToken.Register(sr.Close);
            var readStr = sr.ReadLine();
            cancellationToken.ThrowIfCancellationRequested(); // guard against returning expired token
            // A null line means the client disconnected without sending anything, which is
            // reported as an IOException rather than a null token.
            if (readStr is null)
            {
                throw new IOException($"Pipe was closed but no info was sent by client (ReadLine result null).");
            }

            return readStr;
        }
    }
}
