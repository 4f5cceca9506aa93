/*
 * Login event for OneLogin sign-in; the success label and category come from LoginAnalyticsBase.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class LoginWithOneLoginAttempt : LoginAnalyticsBase
    {
        public LoginWithOneLoginAttempt(bool successful) : base(successful)
        {
        }

        public override string Action => "Login with OneLogin";
    }
}
