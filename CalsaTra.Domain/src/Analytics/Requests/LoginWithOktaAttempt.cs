/*
 * Okta login attempt. The base class turns the outcome flag into the label.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class LoginWithOktaAttempt : LoginAnalyticsBase
    {
        public LoginWithOktaAttempt(bool successful) : base(successful)
        {
        }

        public override string Action => $"Login with Okta";
    }
}
