/*
 * Each read calls the base class Get with a path, optional query parameters and a new
 * deserializer. Token storage, token refresh and exception mapping are handed to the base class in
 * the constructor. Both bundle reads hit the same path; they differ only in whether coordinates
 * are added to the query.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api
{
    /// <summary>
    /// Fetches the gateways of the user's organisation as the bundle tree, optionally for the
    /// device's location, and the custom DNS servers of the gateway servers.
    /// </summary>
    public class GatewaysApi : ManagerBase<TokensWith2Fa>, IGatewaysApi
    {
        /// <summary>
        /// This field and _dateTime are kept only to build the deserializers for each call.
        /// </summary>
        private readonly ILog _log;
        private readonly IDateTime _dateTime;

        /// <summary>
        /// The base address comes from configuration.BaseApiUrl, and the Uri constructor throws if
        /// that string is not a valid absolute URI.
        /// </summary>
        public GatewaysApi(Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory, ILog log, IDateTime dateTime)
            : base(configuration, new Uri(configuration.BaseApiUrl), tokensStorageExtension,
                tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
            _log = log;
            _dateTime = dateTime;
        }

        public Task<Expiring<List<Gateway>>> Get(CancellationToken cancellationToken = default)
        {
            // With no coordinates in the query, the bundles are not tied to the device's location.
            return Get("/v1/servers/bundles", deserializer: new ServerBundlesDeserializer(_log, _dateTime), cancellationToken: cancellationToken);
        }

        public Task<Expiring<List<Gateway>>> Get(GeoCoordinate geoCoordinate, CancellationToken cancellationToken = default)
        {
            // Invariant culture keeps the decimal point a dot whatever the system locale, so
            // latitude 52.52 is sent as "52.52", not "52,52".
            return Get("/v1/servers/bundles",
                new Dictionary<string, string>
                {
                    { "latitude", geoCoordinate.Latitude.ToString(CultureInfo.InvariantCulture) },
                    { "longitude", geoCoordinate.Longitude.ToString(CultureInfo.InvariantCulture) }
                },
                new ServerBundlesDeserializer(_log, _dateTime), cancellationToken);
        }

        public Task<List<CustomDns>> GetCustomDns(CancellationToken cancellationToken = default)
        {
            // Unlike the bundles, the DNS list comes back as a plain list with no expiry.
            return Get("/v1/servers/custom-dns", deserializer: new CustomDnsDeserializer(_log), cancellationToken: cancellationToken);
        }
    }
}
