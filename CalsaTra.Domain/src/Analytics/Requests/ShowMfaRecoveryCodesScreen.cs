/*
 * Analytics event for showing 2FA recovery codes: 2FA category, no label.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowMfaRecoveryCodesScreen : AnalyticEventBase
    {
        public override string Category => "2FA";

        public override string Action => "Show recovery codes";

        public override string Label => null;
    }
}
