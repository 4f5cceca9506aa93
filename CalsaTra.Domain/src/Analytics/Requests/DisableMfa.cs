/*
 * Records disabling a 2FA method. The label is set once and puts the MfaType's string form in
 * backticks, e.g. `Sms` for a member named Sms.
 */
using CalsaTra.Domain.Api.Models;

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
