/*
 * Records that the two-factor code prompt was shown at login, with the method type quoted in the
 * label; category and action are fixed.
 */
using System;
using CalsaTra.Domain2.MfaShared;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowLoginMfaCodeScreen : AnalyticEventBase
    {
        public ShowLoginMfaCodeScreen(MfaType type)
        {
            Label = $"Open login with 2FA code prompt using method: `{type}`";
        }

        public override string Category => "2FA";
        public override string Action => "Open login with 2FA code prompt";
        public override string Label { get; }
    }
}
