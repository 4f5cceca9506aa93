/*
 * Google login attempt. Only the action text is set here; the base supplies the label and
 * category.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class LoginWithGoogleAttempt : LoginAnalyticsBase
    {
        public LoginWithGoogleAttempt(bool successful) : base(successful)
        {
        }

        public override string Action => $"Login with Google";
    }
}
