/*
 * Gives the login events a shared Login category and a success or failure label, so each subclass
 * only supplies its Action text.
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
