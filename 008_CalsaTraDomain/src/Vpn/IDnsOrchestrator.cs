using System;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Vpn.Models;

namespace CalsaTra.Domain.Vpn
{
    public interface IDnsOrchestrator
    {
        event EventHandler ChangedUrgently;
        DnsServers GetDnsForServer(ConnectionAttemptInfo connectionAttempt);
    }
}
