/*
 * Azure AD login attempt. The success or failure label and the category come from
 * LoginAnalyticsBase.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class LoginWithAzureAttempt : LoginAnalyticsBase
    {
        public LoginWithAzureAttempt(bool successful) : base(successful)
        {
        }

        public override string Action => $"Login with Azure AD";
    }
}
