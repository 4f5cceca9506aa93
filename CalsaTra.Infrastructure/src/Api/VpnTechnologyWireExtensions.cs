/*
 * Maps each VPN technology to its API protocol value and to that value's JSON text.
 */
using DalnoTro.ClientApiSdk.ApiFormats;
using Newtonsoft.Json;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api
{
    /// <summary>
    /// The API's names of the VPN technologies ("openvpn_tcp", "openvpn_udp", "valsalia").
    /// </summary>
    public static class VpnTechnologyWireExtensions
    {
        /// <summary>
        /// Any other value, such as an undefined number cast to VpnTechnology, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static VpnProtocol ToVpnProtocol(this VpnTechnology technology) => technology switch
        {
            VpnTechnology.OpenTcp => VpnProtocol.OpenvpnTcp,
            VpnTechnology.OpenUdp => VpnProtocol.OpenvpnUdp,
            VpnTechnology.ValsaLia => VpnProtocol.Valsalia,
            _ => throw new System.ArgumentOutOfRangeException(nameof(technology), technology, null)
        };

        /// <summary>
        /// Serializing gives a quoted JSON string such as "openvpn_tcp", and Trim strips the
        /// quotes, leaving openvpn_tcp.
        /// </summary>
        public static string ToConnectionsInfoString(this VpnTechnology technology) =>
            JsonConvert.SerializeObject(technology.ToVpnProtocol(), ClientApiFormats.JsonSettings).Trim('"');
    }
}
