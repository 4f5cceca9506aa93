/*
 * Records whether a code check while enabling two-factor passed or failed, naming the method type.
 * Its labels match LoginMfaVerify's, and only the action text tells the two apart.
 */
using System;
using CalsaTra.Domain2.MfaShared;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class EnableMfaVerification: AnalyticEventBase
    {
        public EnableMfaVerification(MfaType type, bool isSuccessful)
        {
            Label = isSuccessful
                ? $"2FA code verification successful using method: `{type}`"
                : $"2FA code verification unsuccessful using method: `{type}`";
        }
        
        public override string Category => "2FA";
        public override string Action => "Enable 2FA";
        public override string Label { get; }
    }
}
