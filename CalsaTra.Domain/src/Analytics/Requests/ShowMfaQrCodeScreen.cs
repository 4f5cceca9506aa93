/*
 * Analytics event for showing the 2FA QR code, with no label.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowMfaQrCodeScreen : AnalyticEventBase
    {
        public override string Category => "2FA";

        public override string Action => "Show QR Code";

        public override string Label => null;
    }
}
