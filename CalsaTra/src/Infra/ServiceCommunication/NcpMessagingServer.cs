/*
 * Runs the pipe host in the background and forwards event subscriptions to the event target. Init
 * starts the host's ExecuteAsync with the token of _cts and returns without waiting for the host
 * to finish; only a faulted host is logged. Dispose cancels that token and drops the source. Both
 * bodies run through SyncTask.Run, so each returns a Task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Log;
using BrareVan.Communication.Pipes;
using BrareVan.Communication.Pipes.PubSub;
using BrareVan.Communication.Pipes.Server;
using CalsaTra.Infra.EventsFromService;

namespace CalsaTra.Infra.ServiceCommunication
{
    public class NcpMessagingServer : IMessagingServer, IInitAsync
    {
        private readonly ILog _log;
        private readonly IEventTarget _eventTarget;
        private readonly NamedPipeServer _pipeServer;
        private readonly PipeHost _pipeHost;
        private CancellationTokenSource _cts = new();

        public NcpMessagingServer(NamedPipeServer pipeServer, PipeHost pipeHost, ILog log, IEventTarget eventTarget)
        {
            _pipeServer = pipeServer;
            _pipeHost = pipeHost;
            _log = log;
            _eventTarget = eventTarget;
        }
        
        /// <summary>
        /// Startup waits for Init, and Init returns once the host has been launched, not when it
        /// ends.
        /// </summary>
        public bool InitMustBeAwaitedBeforeAppStart => true;
        
        public Task Dispose()
        {
            return SyncTask.Run(() =>
                {
                    _cts?.Cancel();
                    _cts = null;
                }
            );
        }

        public Task Init()
        {
            return SyncTask.Run(() =>
                {
                    _log.Info($"Starting Pipe server ({_pipeServer.Name})");
                    
                    // The host task is discarded. OnlyOnFaulted means that normal completion or
                    // cancellation through _cts logs nothing, and only a fault reaches the log.
                    _ = _pipeHost
                        .ExecuteAsync(_cts.Token)
                        .ContinueWith(t =>
                            {
                                _log.Info($"Pipe host ended with exception {t.Exception}");
                            }, 
                            TaskContinuationOptions.OnlyOnFaulted
                        );
                    
                    _log.Info($"Pipe server ({_pipeServer.Name}) started.");
                }
            );
        }

        public void Subscribe<T>(Func<T, Task> handleFunc)
        {
            // Handlers are stored by the event target; this class keeps no subscriptions of its
            // own.
            _eventTarget.Subscribe(handleFunc);
        }
    }
}
