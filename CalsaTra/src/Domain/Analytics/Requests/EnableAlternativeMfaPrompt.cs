/*
 * Records the user's choice at the prompt for another two-factor method, labelled setup when
 * isSetupSelected is true and skip otherwise, with the method type in backticks.
 */
using System;
using CalsaTra.Domain2.MfaShared;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class EnableAlternativeMfaPrompt: AnalyticEventBase
    {
        public EnableAlternativeMfaPrompt(MfaType type, bool isSetupSelected)
        {
            Label = isSetupSelected
                ? $"Setup alternative 2FA method: `{type}`"
                : $"Skip alternative 2FA method setup with method: `{type}`";
        }

        public override string Category => "2FA";
        public override string Action => "Enable alternative 2FA method prompt ";
        public override string Label { get; }
    }
}
