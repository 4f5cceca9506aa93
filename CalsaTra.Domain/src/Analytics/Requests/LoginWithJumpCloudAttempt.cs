/*
 * JumpCloud login attempt. The label comes from the outcome flag passed on to LoginAnalyticsBase.
 */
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
