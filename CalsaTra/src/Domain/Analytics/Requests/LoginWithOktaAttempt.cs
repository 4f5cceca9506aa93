/*
 * Login event for Okta sign-in; the label and category come from LoginAnalyticsBase.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class LoginWithOktaAttempt : LoginAnalyticsBase
    {
        public LoginWithOktaAttempt(bool successful) : base(successful)
        {
        }

        public override string Action => "Login with Okta";
    }
}
