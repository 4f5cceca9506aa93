/*
 * Adapts a Windows service to two plain callbacks: start and stop go to the supplied actions, a
 * system shutdown is handled as a stop, and an exception from either action sets the
 * service-exception exit code and then propagates.
 */
using System;
using System.ServiceProcess;

namespace CalsaTra.Service
{
    public class DelegatingService : ServiceBase
    {
        private const Int32 ErrorExceptionInService = 1064;

        private readonly Action _startAction;
        private readonly Action _stopAction;

        public DelegatingService(Action startAction, Action stopAction)
        {
            _startAction = startAction;
            _stopAction = stopAction;
            // Without this flag OnShutdown is not called when the machine shuts down.
            CanShutdown = true;
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                _startAction();
            }
            catch (Exception)
            {
                ExitCode = ErrorExceptionInService;
                // ExitCode is set before rethrowing, so the failure reaches the service manager
                // with that code.
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                _stopAction();
            }
            catch (Exception)
            {
                ExitCode = ErrorExceptionInService;
                throw;
            }
        }

        protected override void OnShutdown()
        {
            OnStop();
        }
    }
}
