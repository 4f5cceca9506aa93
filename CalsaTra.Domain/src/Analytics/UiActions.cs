/*
 * Implements IAnalytics by writing each event to the application log at info level through the
 * event's ToString. Dispose has nothing to release and returns a completed task at once.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics.Requests;

namespace CalsaTra.Domain.Analytics
{
    public class UiActions : IAnalytics
    {
        private readonly ILog _log;

        public UiActions(ILog log)
        {
            _log = log;
        }

        public void Log(AnalyticEventBase analyticEvent)
        {
            _log.Info(analyticEvent.ToString());
        }

        public Task Dispose()
        {
            return Task.CompletedTask;
        }
    }
}
