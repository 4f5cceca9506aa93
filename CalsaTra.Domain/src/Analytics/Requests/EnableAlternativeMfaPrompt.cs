/*
 * Records the user's answer at the alternative 2FA prompt. isSetupSelected chooses between a setup
 * label and a skip label, and both name the method type in backticks, so the two outcomes can be
 * told apart per method.
 */
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class EnableAlternativeMfaPrompt : AnalyticEventBase
    {
        public EnableAlternativeMfaPrompt(MfaType type, bool isSetupSelected)
        {
            if (isSetupSelected)
            {
                Label = $"Setup alternative 2FA method: `{type}`";
            }
            else
            {
                Label = $"Skip alternative 2FA method setup with method: `{type}`";
            }
        }

        public override string Category => "2FA";
        public override string Action => "Enable alternative 2FA method prompt ";
        public override string Label { get; }
    }
}
