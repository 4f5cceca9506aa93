/*
 * Login event for JumpCloud sign-in; the success label and category come from LoginAnalyticsBase.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class LoginWithJumpCloudAttempt : LoginAnalyticsBase
    {
        public LoginWithJumpCloudAttempt(bool successful) : base(successful)
        {
        }

        public override string Action => "Login with JumpCloud";
    }
}
