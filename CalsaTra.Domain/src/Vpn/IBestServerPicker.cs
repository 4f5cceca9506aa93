using System.Collections.Generic;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Vpn
{
    /// <summary>
    /// Picks the server to connect to from the remaining candidates.
    /// </summary>
    public interface IBestServerPicker
    {
        Server GetBestServer(List<Server> remainingServers);
    }
}
