/*
 * Records checking a 2FA code during login. It builds the same success or failure label as the
 * enable-2FA verification event but reports it under its own login action.
 */
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class LoginMfaVerify : AnalyticEventBase
    {
        public LoginMfaVerify(MfaType type, bool isSuccessful)
        {
            Label = isSuccessful ? $"2FA code verification successful using method: `{type}`" : $"2FA code verification unsuccessful using method: `{type}`";
        }

        public override string Category => "2FA";
        public override string Action => "Login with 2FA";
        public override string Label { get; }
    }
}
