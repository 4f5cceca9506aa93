/*
 * Two-factor event for showing the recovery codes; it has no label, so only category and action
 * appear.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowMfaRecoveryCodesScreen : AnalyticEventBase
    {
        public override string Category => "2FA";
        public override string Action => "Show recovery codes";
        public override string Label => null;
    }
}
