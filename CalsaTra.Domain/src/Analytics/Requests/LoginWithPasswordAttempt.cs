/*
 * Password login attempt. The label and the Login category come from LoginAnalyticsBase.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class LoginWithPasswordAttempt : LoginAnalyticsBase
    {
        public LoginWithPasswordAttempt(bool successful) : base(successful)
        {
        }

        public override string Action => $"Login with password";
    }
}
