/*
 * Records the result of a two-factor code check during login, with the method type in the label.
 * The labels equal those of EnableMfaVerification, and only Action differs.
 */
using System;
using CalsaTra.Domain2.MfaShared;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class LoginMfaVerify : AnalyticEventBase
    {
        public LoginMfaVerify(MfaType type, bool isSuccessful)
        {
            Label = isSuccessful
                ? $"2FA code verification successful using method: `{type}`"
                : $"2FA code verification unsuccessful using method: `{type}`";
        }
        
        public override string Category => "2FA";
        public override string Action => "Login with 2FA";
        public override string Label { get; }
    }
}
