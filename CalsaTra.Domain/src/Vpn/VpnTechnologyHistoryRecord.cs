/*
 * Mutable holder for a list of VPN technologies, initialized empty rather than null.
 */
using CalsaTra.Domain.Api.Models;
using System.Collections.Generic;

namespace CalsaTra.Domain.Vpn
{
    public class VpnTechnologyHistoryRecord
    {
        public List<VpnTechnology> VpnTechnologies { get; set; } = new List<VpnTechnology>();
    }
}
