/*
 * Login event for Google sign-in; the label and category come from LoginAnalyticsBase.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class LoginWithGoogleAttempt : LoginAnalyticsBase
    {
        public LoginWithGoogleAttempt(bool successful) : base(successful)
        {
        }

        public override string Action => "Login with Google";
    }
}
