using System.Collections.Generic;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Vpn
{
    public interface IBestServerPicker
    {
        Server GetBestServer(List<Server> remainingServers);
    }
}
