/*
 * Records showing the login 2FA code prompt. The label is fixed in the constructor, repeats the
 * action text and adds the method type in backticks.
 */
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowLoginMfaCodeScreen : AnalyticEventBase
    {
        public ShowLoginMfaCodeScreen(MfaType type)
        {
            Label = $"Open login with 2FA code prompt using method: `{type}`";
        }

        public override string Category => $"2FA";
        public override string Action => $"Open login with 2FA code prompt";

        public override string Label { get; }
    }
}
