/*
 * Events carrying a new IP insight. The online and offline subclasses add nothing but their type,
 * so listeners can tell an online fetch from other data by which one arrives.
 */
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.IpInsights
{
    public abstract class IpInsightsChangedEvent
    {
        protected IpInsightsChangedEvent(IpInsight ipInsight)
        {
            NewValue = ipInsight;
        }

        public IpInsight NewValue { get; }
    }

    public class IpInsightsChangedOnlineEvent : IpInsightsChangedEvent
    {
        public IpInsightsChangedOnlineEvent(IpInsight ipInsight) : base(ipInsight)
        {
        }
    }

    public class IpInsightsChangedOfflineEvent : IpInsightsChangedEvent
    {
        public IpInsightsChangedOfflineEvent(IpInsight ipInsight) : base(ipInsight)
        {
        }
    }
}
