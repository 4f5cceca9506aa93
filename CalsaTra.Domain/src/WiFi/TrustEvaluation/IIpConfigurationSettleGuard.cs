using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.WiFi.TrustEvaluation
{
    /// <summary>
    /// Holds back a trust verdict while a new network's IP configuration is still settling.
    /// </summary>
    public interface IIpConfigurationSettleGuard
    {
        bool ShouldDefer(Option<WiFiNetwork> network, List<RemoteWiFiInfo> trustedNetworks);
        event Func<Task> TimedOut;
    }
}
