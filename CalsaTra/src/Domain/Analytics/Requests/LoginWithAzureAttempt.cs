/*
 * Login event for Azure AD sign-in; the label and category come from LoginAnalyticsBase.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class LoginWithAzureAttempt : LoginAnalyticsBase
    {
        public LoginWithAzureAttempt(bool successful) : base(successful)
        {
        }

        public override string Action => "Login with Azure AD";
    }
}
