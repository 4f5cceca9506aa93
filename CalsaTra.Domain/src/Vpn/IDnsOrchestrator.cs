using System;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Vpn.Models;

namespace CalsaTra.Domain.Vpn
{
    /// <summary>
    /// Chooses the DNS servers for a connection, and signals when they must change at once.
    /// </summary>
    public interface IDnsOrchestrator
    {
        event EventHandler ChangedUrgently;
        DnsServers GetDnsForServer(ConnectionAttemptInfo connectionAttempt);
    }
}
