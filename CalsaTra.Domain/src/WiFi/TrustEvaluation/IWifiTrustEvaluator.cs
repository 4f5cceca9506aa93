using System.Collections.Generic;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.WiFi.TrustEvaluation
{
    /// <summary>
    /// Decides whether a Wi-Fi network is among the trusted networks in the configuration.
    /// </summary>
    public interface IWifiTrustEvaluator
    {
        bool IsTrusted(WiFiNetwork current, List<RemoteWiFiInfo> config);
    }
}
