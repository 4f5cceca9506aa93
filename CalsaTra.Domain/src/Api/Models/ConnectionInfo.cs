/*
 * Immutable description of one connection: the private and server IP addresses, the device
 * identifier and name, the VPN technology and a smart access flag.
 */
using System;
using System.Net;

namespace CalsaTra.Domain.Api.Models
{
    public class ConnectionInfo
    {
        /// <summary>
        /// A null in any of the four reference arguments throws ArgumentNullException naming it;
        /// the enum and the bool need no check.
        /// </summary>
        public ConnectionInfo(IPAddress privateIp, string deviceIdentifier, string deviceName, IPAddress serverIp, VpnTechnology protocol, bool isSmartAccessServer)
        {
            PrivateIp = privateIp ?? throw new ArgumentNullException(nameof(privateIp));
            DeviceIdentifier = deviceIdentifier ?? throw new ArgumentNullException(nameof(deviceIdentifier));
            DeviceName = deviceName ?? throw new ArgumentNullException(nameof(deviceName));
            ServerIp = serverIp ?? throw new ArgumentNullException(nameof(serverIp));
            Protocol = protocol;
            IsSmartAccessServer = isSmartAccessServer;
        }

        public IPAddress PrivateIp { get; }
        public string DeviceIdentifier { get; }
        public string DeviceName { get; }
        public IPAddress ServerIp { get; }
        public VpnTechnology Protocol { get; }
        public bool IsSmartAccessServer { get; }
    }
}
