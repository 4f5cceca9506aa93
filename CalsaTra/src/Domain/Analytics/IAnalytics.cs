/*
 * Analytics sink: Log records one event, and Dispose is asynchronous, so it must be awaited.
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
