/*
 * OneLogin login attempt. Only Action differs from the other LoginAnalyticsBase events.
 */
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
