/*
 * Main-area event for showing the screen with no gateways; it has no label, so only category and
 * action appear.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowNoGatewaysScreen : AnalyticEventBase
    {
        public override string Category => "Main";
        public override string Action => "Show no gateways screen";
        public override string Label => null;
    }
}
