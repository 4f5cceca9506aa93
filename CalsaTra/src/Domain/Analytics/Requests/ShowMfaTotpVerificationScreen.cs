/*
 * Two-factor event for opening authentication app verification; it has no label, so only category
 * and action appear.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowMfaTotpVerificationScreen : AnalyticEventBase
    {
        public override string Category => "2FA";
        public override string Action => "Open authentication app verification";
        public override string Label => null;
    }
}
