/*
 * Two-factor event for the suggestion to download an authentication app; it has no label, so only
 * category and action appear.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowMfaTotpAppDownloadScreen : AnalyticEventBase
    {
        public override string Category => "2FA";
        public override string Action => "Open authentication app download suggestion";
        public override string Label => null;
    }
}
