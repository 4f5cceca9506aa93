/*
 * Sends events as category, action and label strings, reports errors through a callback, and
 * flushes.
 */
using System;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Analytics
{
    public interface IAnalyticsClient
    {
        Task TriggerEvent(
            string category,
            string action,
            string label,
            Action<string> logErrorAction
        );

        Task Flush();
    }
}
