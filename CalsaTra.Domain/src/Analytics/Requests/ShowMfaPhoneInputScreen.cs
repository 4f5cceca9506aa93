/*
 * Records opening the 2FA phone number input. The event has a category and an action but a null
 * label.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowMfaPhoneInputScreen : AnalyticEventBase
    {
        public override string Category => $"2FA";
        public override string Action => $"Open phone number input";
        public override string Label => null;
    }
}
