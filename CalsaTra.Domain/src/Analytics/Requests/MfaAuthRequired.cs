/*
 * Analytics event for a required 2FA login step, under Login with no label.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class MfaAuthRequired : AnalyticEventBase
    {
        public override string  Category => Domain.Analytics.Category.Login;
        public override string  Action   => AppAction.MfaAuthRequired;
        public override string? Label    => null;
    }
}
