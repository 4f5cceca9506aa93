using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Domain.Vpn.Models;

namespace CalsaTra.Domain.Vpn
{
    /// <summary>
    /// Reads network details of a VPN connection.
    /// </summary>
    public interface INetworkInformation
    {
        /// <summary>
        /// The address the VPN gave this device for the connection; None when it cannot be read.
        /// </summary>
        Task<Option<IPAddress>> GetVpnLocalIp(ConnectionAttemptInfo connectionAttemptInfo, CancellationToken cancellationToken);
    }
}
