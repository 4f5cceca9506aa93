/*
 * Records turning off a two-factor method, with the MfaType's text quoted in backticks inside the
 * label.
 */
using System;
using CalsaTra.Domain2.MfaShared;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class DisableMfa : AnalyticEventBase
    {
        public DisableMfa(MfaType type)
        {
            Label = $"Disable 2FA method: `{type}`";
        }

        public override string Category => "2FA";
        public override string Action => "Disable 2FA";
        public override string Label { get; }
    }
}
