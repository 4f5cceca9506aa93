using System.Collections.Generic;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.WiFi.TrustEvaluation
{
    public interface IWifiTrustEvaluator
    {
        bool IsTrusted(WiFiNetwork current, List<RemoteWiFiInfo> config);
    }
}
