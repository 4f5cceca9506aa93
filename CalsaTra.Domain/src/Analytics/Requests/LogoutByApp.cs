/*
 * Analytics event for a logout started by the app, reported under Account with a fixed label.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class LogoutByApp : AnalyticEventBase
    {
        public override string Category => Domain.Analytics.Category.Account;
        public override string Action   => Domain.Analytics.AppAction.LogOut;
        public override string Label    => "Logout initiated by app";
    }
}
