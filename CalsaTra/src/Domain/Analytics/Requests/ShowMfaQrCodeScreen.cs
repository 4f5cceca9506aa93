/*
 * Two-factor event for showing the QR code; it has no label, so only category and action appear.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowMfaQrCodeScreen : AnalyticEventBase
    {
        public override string Category => "2FA";
        public override string Action => "Show QR Code";
        public override string Label => null;
    }
}
