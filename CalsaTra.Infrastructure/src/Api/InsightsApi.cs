/*
 * Fetches the IP location details that the client API reports and turns them into the domain
 * IpInsight record together with its expiry. Both public methods get an Expiring<IpInsights> from
 * a base-class request and pass it through Map. That value is decoded by an
 * ExpiringDataDeserializer built from the injected log and date-time source. One method asks
 * through the inherited GetIpInsights call; the other sends the details of an open VPN connection
 * to a locations endpoint. The protocol is turned into a plain string through a Map overload that
 * takes a VpnTechnology.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers.Ip;
using DalnoTro.ClientApiSdk.Models;
using Newtonsoft.Json;
using DalnoTro.ClientApiSdk.ApiFormats;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Models;
using Expiring = CalsaTra.Domain.Api.Models.Expiring<CalsaTra.Domain.Api.Models.IpInsight>;

namespace CalsaTra.Infrastructure.Api
{
    public partial class InsightsApi : IpManager<TokensWith2Fa>, IInsightsApi
    {
        /// <summary>
        /// Log and date-time source, both handed to every ExpiringDataDeserializer created in this
        /// file.
        /// </summary>
        private readonly Common.Domain.Log.ILog _log;
        private readonly Common.Domain.DateTime.IDateTime _dateTime;

        public InsightsApi(
            Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory,
            Common.Domain.Log.ILog log,
            Common.Domain.DateTime.IDateTime dateTime)
            : base(
                configuration,
                tokensStorageExtension,
                tokensRefreshExtension,
                exceptionMapExtension,
                customHandlersFactory)
        {
            this._log = log;
            this._dateTime = dateTime;
        }

        /// <summary>
        /// The inherited GetIpInsights builds and sends the request, and the deserializer produces
        /// the expiring wrapper; the result then goes through Map, and the token is passed along
        /// unchanged.
        /// </summary>
        public async Task<Expiring> GetIpInsight(CancellationToken cancellationToken = default)
        {
            var apiResponse = await this.GetIpInsights<Domain.Api.Models.Expiring<IpInsights>>(
                    deserializer: new ExpiringDataDeserializer<IpInsights>(this._log, this._dateTime),
                    cancellationToken: cancellationToken);

            return Map(apiResponse);
        }

        /// <summary>
        /// Asks for the location of an established VPN session. The server address, the
        /// tunnel-local address and the protocol go to the base Get call as a named parameter map.
        /// A null serverIp or vpnLocalIp throws NullReferenceException from ToString before any
        /// request is made.
        /// </summary>
        public async Task<Expiring> GetIpInsightFromVpnConnectionInfo(
            IPAddress serverIp,
            IPAddress vpnLocalIp,
            VpnTechnology protocol,
            CancellationToken cancellationToken = default)
        {
            var apiResponse = await Get<Domain.Api.Models.Expiring<IpInsights>>(
                "/v1/open-connections/locations",
                new Dictionary<string, string>
                {
                    { "server_ip", serverIp.ToString() },
                    { "private_ip", vpnLocalIp.ToString() },
                    { "protocol", this.ToClientApiString(protocol) },
                },
                new ExpiringDataDeserializer<IpInsights>(this._log, this._dateTime),
                cancellationToken
            );

            return Map(apiResponse);
        }

        /// <summary>
        /// Copies ExpiresIn and LocalExpiresAt unchanged and flattens the payload into IpInsight,
        /// taking the parsed location and IP. A null Protected maps to IsProtected false, so null
        /// gives false and true stays true.
        /// </summary>
        private static Expiring Map(Domain.Api.Models.Expiring<IpInsights> apiData)
            => new Expiring
            {
                ExpiresIn = apiData.ExpiresIn,
                LocalExpiresAt = apiData.LocalExpiresAt,
                Data = new IpInsight
                {
                    Coordinates = apiData.Data.LocationParsed,
                    Country = apiData.Data.Country,
                    CountryCode = apiData.Data.CountryCode,
                    IsProtected = apiData.Data.Protected ?? false,
                    Ip = apiData.Data.IpParsed,
                },
            };

        /// <summary>
        /// Serializes the protocol's client-API form with the shared SDK JSON settings and strips
        /// double quotes from both ends, so a value that serializes as the JSON string "abc" is
        /// sent as abc.
        /// </summary>
        private string ToClientApiString(VpnTechnology protocol) =>
            JsonConvert.SerializeObject(this.Map(protocol), ClientApiFormats.JsonSettings).Trim('"');

    }
}
