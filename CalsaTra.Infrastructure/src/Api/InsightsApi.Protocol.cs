/*
 * Lets InsightsApi send a technology as its wire protocol.
 */
using CalsaTra.Domain.Api.Models;
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api
{
    public partial class InsightsApi
    {
        /// <summary>
        /// Unknown values throw.
        /// </summary>
        private VpnProtocol Map(VpnTechnology protocol) => protocol.ToVpnProtocol();
    }
}
