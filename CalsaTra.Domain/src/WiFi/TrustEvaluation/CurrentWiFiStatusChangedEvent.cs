/*
 * Value-equal event giving the current SSID, which may be None, and whether the network is
 * trusted. Equals and GetHashCode use both fields, which lets a publisher skip a status identical
 * to the last one.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain.WiFi.TrustEvaluation
{
    public class CurrentWiFiStatusChangedEvent
    {
        public CurrentWiFiStatusChangedEvent(Option<string> ssid, bool isTrusted)
        {
            Ssid = ssid;
            IsTrusted = isTrusted;
        }

        public Option<string> Ssid { get; }
        public bool IsTrusted { get; }

        public override bool Equals(object obj)
        {
            return obj is CurrentWiFiStatusChangedEvent typed && Ssid.Equals(typed.Ssid) && IsTrusted == typed.IsTrusted;
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Ssid, IsTrusted);
        }
    }
}
