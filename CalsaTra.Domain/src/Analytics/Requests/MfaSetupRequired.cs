/*
 * Analytics event for required 2FA setup during login; it has no label, so ToString leaves out the
 * parentheses.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class MfaSetupRequired : AnalyticEventBase
    {
        public override string  Category => Domain.Analytics.Category.Login;
        public override string  Action   => AppAction.MfaSetupRequired;
        public override string? Label    => null;
    }
}
