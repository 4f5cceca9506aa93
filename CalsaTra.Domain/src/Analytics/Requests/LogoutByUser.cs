/*
 * Records a logout started by the user. Category, action and label are constants, and the
 * constructor takes no arguments.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class LogoutByUser : AnalyticEventBase
    {
        public override string Category => $"Account";
        public override string Action => $"Log out";
        public override string Label => $"Logout initiated by user";
    }
}
