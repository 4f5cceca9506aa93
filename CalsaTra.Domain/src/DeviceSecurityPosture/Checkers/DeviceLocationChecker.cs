/*
 * Answers device_location rules with a country string. Until an IpInsightsChangedEvent arrives,
 * the stored result holds "failed". Each event replaces the result with the event's
 * NewValue.Country. GetResultInternal ignores the rule and returns whichever result was stored
 * last.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Api.Models.DeviceSecurityPosture;
using CalsaTra.Domain.DeviceSecurityPosture.CheckResults;
using CalsaTra.Domain.IpInsights;

namespace CalsaTra.Domain.DeviceSecurityPosture.Checkers
{
    public class DeviceLocationChecker : DspRuleCheckerBase, IListen<IpInsightsChangedEvent>
    {
        private ArrayElementCriteriaDspRuleValueResult<string> _cachedResult;

        public DeviceLocationChecker() : base("device_location")
        {
            _cachedResult = new ArrayElementCriteriaDspRuleValueResult<string>("failed", Identifier);
        }

        public Task Handle(IpInsightsChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                return _cachedResult = new ArrayElementCriteriaDspRuleValueResult<string>(e.NewValue.Country, Identifier);
            });
        }

        protected override Task<DspRuleResult> GetResultInternal(DspRule _)
        {
            return Task.FromResult((DspRuleResult)_cachedResult);
        }
    }
}
