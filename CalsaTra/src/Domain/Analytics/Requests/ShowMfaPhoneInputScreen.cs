/*
 * Two-factor event for opening the phone number input; it has no label, so only category and
 * action appear.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowMfaPhoneInputScreen : AnalyticEventBase
    {
        public override string Category => "2FA";
        public override string Action => "Open phone number input";
        public override string Label => null;
    }
}
