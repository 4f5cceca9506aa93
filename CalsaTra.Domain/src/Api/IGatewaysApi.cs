/*
 * Declares calls that fetch gateway lists wrapped in Expiring, either without a filter or for a
 * GeoCoordinate, plus a list of CustomDns entries.
 */
using DalnoTro.Utils;
using CalsaTra.Domain.Api.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Api
{
    public interface IGatewaysApi
    {
        Task<Expiring<List<Gateway>>> Get(CancellationToken cancellationToken = default);

        Task<Expiring<List<Gateway>>> Get(GeoCoordinate geoCoordinate, CancellationToken cancellationToken = default);

        /// <summary>
        /// This returns a plain list, not one wrapped in Expiring like the gateway calls.
        /// </summary>
        Task<List<CustomDns>> GetCustomDns(CancellationToken cancellationToken = default);
    }
}
