/*
 * Records the result of checking a 2FA code while 2FA is being enabled. The label states success
 * or failure and names the method; Category and Action stay fixed.
 */
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class EnableMfaVerification : AnalyticEventBase
    {
        public EnableMfaVerification(MfaType type, bool isSuccessful)
        {
            Label = isSuccessful ? $"2FA code verification successful using method: `{type}`" : $"2FA code verification unsuccessful using method: `{type}`";
        }

        public override string Category => "2FA";
        public override string Action => "Enable 2FA";
        public override string Label { get; }
    }
}
