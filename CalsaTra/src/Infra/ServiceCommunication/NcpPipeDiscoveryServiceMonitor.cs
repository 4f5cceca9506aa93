using System;
using System.Threading;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain2.Service;
using BrareVan.Communication.Pipes;

namespace CalsaTra.Infra.ServiceCommunication
{
    /// <summary>
    /// While started, checks the service pipe every interval and publishes a change:
    /// ServiceFailureEvent when the pipe stops answering, ServiceIsRunningEvent when it answers
    /// again. The service is taken as running when the monitor starts.
    /// </summary>
    public class NcpPipeDiscoveryServiceMonitor : IServiceMonitor
    {
        public class Options
        {
            public Options(string servicePipeName, TimeSpan checkInterval)
            {
                ServicePipeName = servicePipeName;
                CheckInterval = checkInterval;
            }

            public string ServicePipeName { get; }
            public TimeSpan CheckInterval { get; }
        }

        private readonly IEvents _events;
        private readonly ILog _log;
        private readonly TimeSpan _checkInterval;
        private readonly IPublicPipe _servicePipe;
        private readonly object _lockObj = new object();
        private System.Threading.Timer _timer;
        private bool _isServiceRunning;

        public NcpPipeDiscoveryServiceMonitor(Options options, IEvents events, ILog log)
        {
            _events = events;
            _log = log;
            _checkInterval = options.CheckInterval;
            _servicePipe = new PublicPipeWrapper(new PipePublicName(options.ServicePipeName));
        }

        public void Start()
        {
            lock (_lockObj)
            {
                if (_timer != null)
                {
                    return;
                }

                _isServiceRunning = true;
                _timer = new System.Threading.Timer(_ => Check(), null, _checkInterval, Timeout.InfiniteTimeSpan);
            }
        }

        public void Stop()
        {
            lock (_lockObj)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// The next check is armed only after this one ends, so a slow connect never overlaps the
        /// next.
        /// </summary>
        private void Check()
        {
            var isAvailable = _servicePipe.IsAvailable();

            lock (_lockObj)
            {
                if (_timer == null)
                {
                    return;
                }

                if (isAvailable != _isServiceRunning)
                {
                    _isServiceRunning = isAvailable;
                    _log.Info($"Service pipe is {(isAvailable ? "available again" : "not available")}.");
                    _events.PublishAndForget(isAvailable ? new ServiceIsRunningEvent() : new ServiceFailureEvent(false));
                }

                _timer.Change(_checkInterval, Timeout.InfiniteTimeSpan);
            }
        }
    }
}
