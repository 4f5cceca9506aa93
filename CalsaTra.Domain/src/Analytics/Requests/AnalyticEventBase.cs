/*
 * Base for analytics events, with a category, an action and an optional label.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public abstract class AnalyticEventBase
    {
        public abstract string Category { get; }
        public abstract string Action   { get; }
        public abstract string? Label   { get; }

        public override string ToString()
        {
            string message = $"{Category}: {Action}";
            // A null or empty label drops the parentheses, e.g. "Login: 2FA auth required".
            return !string.IsNullOrEmpty(Label)
                ? $"{message} ({Label})"
                : $"{message}";
        }
    }
}
