/*
 * Two-factor event for opening phone number verification; it has no label, so only category and
 * action appear.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowMfaSmsVerifyScreen : AnalyticEventBase
    {
        public override string Category => "2FA";
        public override string Action => "Open phone number verification";
        public override string Label => null;
    }
}
