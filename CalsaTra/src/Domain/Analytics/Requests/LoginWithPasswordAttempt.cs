/*
 * Login event for password sign-in; the success label and category come from LoginAnalyticsBase.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class LoginWithPasswordAttempt : LoginAnalyticsBase
    {
        public LoginWithPasswordAttempt(bool successful) : base(successful)
        {
        }

        public override string Action => "Login with password";
    }
}
