/*
 * IAnalytics implementation that writes each event's ToString at info level to the log. Dispose
 * has nothing to release and completes at once.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using System.Threading.Tasks;

namespace CalsaTra.Infra.Analytics
{
    public class LoggingAnalytics : IAnalytics
    {
        private readonly ILog _log;

        public LoggingAnalytics(ILog log)
        {
            _log = log;
        }

        public Task Dispose() => Task.CompletedTask;

        public void Log(AnalyticEventBase analyticEvent) => _log.Info(analyticEvent.ToString());
    }
}
