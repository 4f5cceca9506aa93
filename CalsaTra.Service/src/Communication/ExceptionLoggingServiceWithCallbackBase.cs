/*
 * Adds callback registration to the logging base class. RegisterCallback runs
 * EventsCallback.Register through LogException, so it must be called from within a client's
 * service call.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.ServiceContracts;

namespace CalsaTra.Service.Communication
{
    public abstract class ExceptionLoggingServiceWithCallbackBase<T> : ExceptionLoggingServiceBase, IServiceWithCallback
    {
        private readonly EventsCallback<T> _callback;

        public ExceptionLoggingServiceWithCallbackBase(EventsCallback<T> callback, ILog log) : base(log)
        {
            _callback = callback;
        }

        public void RegisterCallback()
        {
            LogException(() => { _callback.Register(); });
        }
    }
}
