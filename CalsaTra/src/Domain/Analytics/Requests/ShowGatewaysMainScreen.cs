/*
 * Main-area event for showing the gateway screen; it has no label, so only category and action
 * appear.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowGatewaysMainScreen : AnalyticEventBase
    {
        public override string Category => "Main";
        public override string Action => "Show main screen";
        public override string Label => null;
    }
}
