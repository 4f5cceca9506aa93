/*
 * Runs the named-pipe server the app connects to and registers handlers for app commands and
 * queries. StartAsync launches the pipe host with a fresh cancellation source without waiting on
 * it, StopAsync cancels that source, and both Subscribe overloads register with the query handler
 * so commands and queries share one path.
 */
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Boot;
using CalsaTra.Service.Communication.AppMessagesHandling;
using BrareVan.Communication.Pipes;
using BrareVan.Communication.Pipes.PubSub;
using BrareVan.Communication.Pipes.Server;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.NcpAdapter
{
    public class NcpMessagingServer : IManagedLifecycle, IMessagingServer
    {
        private readonly ILog _log;
        private readonly NamedPipeServer _namedPipeServer;
        private readonly PipeHost _pipeHost;
        private readonly IQuery _query;
        /// <summary>
        /// Null until StartAsync runs; StopAsync's null-conditional call makes stopping before
        /// starting a no-op.
        /// </summary>
        private CancellationTokenSource _cts;

        public NcpMessagingServer(NamedPipeServer namedPipeServer, PipeHost pipeHost, ICommandTarget commandTarget,
            IQuery query, ILog log)
        {
            _log = log;
            _namedPipeServer = namedPipeServer;
            _pipeHost = pipeHost;
            _query = query;
        }

        public bool InitMustBeAwaitedBeforeAppStart { get; } = true;

        public Task StartAsync(CancellationToken cancellationToken)
        {
            return SyncTask.Run(() =>
            {
                _cts = new CancellationTokenSource();
                _log.Info($"Starting pipe server ({_namedPipeServer.Name}).");
                // The host task is not awaited, so StartAsync completes once it is launched; the
                // continuation runs only if the host faults, logging a warning instead of failing
                // startup.
                _pipeHost.ExecuteAsync(_cts.Token).ContinueWith(t => { _log.Warn($"Failed to start Pipe host.", t.Exception); },
                    TaskContinuationOptions.OnlyOnFaulted);
                _log.Info($"Pipe server ({_namedPipeServer.Name}) started.");
            });
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return SyncTask.Run(() =>
            {
                try
                {
                    _log.Info($"Stopping pipe server ({_namedPipeServer.Name}).");
                    _cts?.Cancel();
                    _log.Info($"Pipe server ({_namedPipeServer.Name}) stopped.");
                }
                catch (Exception e)
                {
                    _log.Warn($"Failed to stop Pipe server ({_namedPipeServer.Name})", e);
                }
            });
        }

        public void Subscribe<T>(Func<T, Task> handleFunc)
        {
            // Commands become queries returning Void: the handler is awaited, then Void.Singleton
            // is the reply, so a handler with no result fits the query registration.
            _query.TryRegister<T, DalnoTro.Utils.Void>(async cmd =>
                {
                    await handleFunc.Invoke(cmd);
                    return DalnoTro.Utils.Void.Singleton;
                });
        }

        public void Subscribe<T, R>(Func<T, Task<R>> handleFunc) where T : ServiceContracts.Messaging.IAppQueryRequest<R>
        {
            // Queries need no adapter, since the handler already returns the reply type R.
            _query.TryRegister(handleFunc);
        }
    }
}
