/*
 * Analytics sink that writes each event's ToString text to the info log and holds no resources.
 */
using System.Threading.Tasks;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.Domain.Analytics
{
    public class LoggingAnalytics : IAnalytics
    {
        private readonly ILog _log;

        public LoggingAnalytics(ILog log)
        {
            _log = log;
        }

        public void Log(AnalyticEventBase analyticEvent)
        {
            _log.Info(analyticEvent.ToString());
        }

        /// <summary>
        /// Nothing to release, so disposal completes at once.
        /// </summary>
        public Task Dispose()
        {
            return Task.CompletedTask;
        }
    }
}
