/*
 * Shared base for login events that fixes the category and the success label, so each subclass
 * only names its login method through Action.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public abstract class LoginAnalyticsBase : AnalyticEventBase
    {
        protected LoginAnalyticsBase(bool successful)
        {
            Label = successful ? "Login successful" : "Login unsuccessful";
        }
        
        public override string Category => "Login";
        public override string Label { get; }
    }
}
