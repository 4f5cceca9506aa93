/*
 * Sink for analytic events: logs one event synchronously and offers async disposal.
 */
using System.Threading.Tasks;
using CalsaTra.Domain.Analytics.Requests;

namespace CalsaTra.Domain.Analytics
{
    public interface IAnalytics
    {
        void Log(AnalyticEventBase analyticEvent);

        Task Dispose();
    }
}
