/*
 * Main-area event for showing the gateway loading screen; it has no label, so only category and
 * action appear.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowGatewaysLoadingScreen : AnalyticEventBase
    {
        public override string Category => "Main";
        public override string Action => "Show loading screen";
        public override string Label => null;
    }
}
