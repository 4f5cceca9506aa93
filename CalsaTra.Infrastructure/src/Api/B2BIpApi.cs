/*
 * Gets IP location insight and threat-block DNS servers from the client API and turns the wire
 * models into domain types. Insight comes either from the SDK's GetIpInsights call or from the
 * open-connections endpoint, keyed by VPN server address, tunnel address and protocol; both
 * results pass through the same Map. Every reply keeps ExpiresIn and LocalExpiresAt from the
 * Expiring wrapper, so callers can hold each answer until it expires. The log and clock are handed
 * to a new deserializer on each call.
 */
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.ApiFormats;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers.Ip;
using DalnoTro.ClientApiSdk.Models;
using DalnoTro.Utils;
using Newtonsoft.Json;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.ThreatBlock;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Infrastructure.Api
{
    public partial class B2BIpApi : IpManager<TokensWith2Fa>, IB2BIpApi
    {
        private readonly ILog _log;
        private readonly IDateTime _dateTime;

        public B2BIpApi(Configuration configuration, ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension, TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension, ExceptionMapExtension exceptionMapExtension, ICustomHandlersFactory customHandlersFactory, ILog log, IDateTime dateTime)
            : base(configuration, tokensStorageExtension, tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
            _log = log;
            _dateTime = dateTime;
        }

        public async Task<Expiring<IpInsight>> GetIpInsight(CancellationToken cancellationToken = default)
        {
            var apiData = await GetIpInsights<Expiring<IpInsights>>(null, new ExpiringDataDeserializer<IpInsights>(_log, _dateTime), cancellationToken);

            return Map(apiData);
        }

        public async Task<Expiring<IpInsight>> GetIpInsightFromVpnConnectionInfo(IPAddress serverIp, IPAddress vpnLocalIp, VpnTechnology protocol, CancellationToken cancellationToken = default)
        {
            // The two addresses and the protocol go as query parameters, the protocol in its
            // client API string form.
            var apiData = await Get<Expiring<IpInsights>>("/v1/open-connections/locations", new Dictionary<string, string>
            {
                ["server_ip"] = serverIp.ToString(),
                ["private_ip"] = vpnLocalIp.ToString(),
                ["protocol"] = ToClientApiString(protocol)
            }, new ExpiringDataDeserializer<IpInsights>(_log, _dateTime), cancellationToken);

            return Map(apiData);
        }

        /// <summary>
        /// Copies the expiry fields through unchanged and flattens the insight payload; a missing
        /// Protected flag counts as not protected, so null becomes false.
        /// </summary>
        private static Expiring<IpInsight> Map(Expiring<IpInsights> apiData)
        {
            return new Expiring<IpInsight>
            {
                ExpiresIn = apiData.ExpiresIn,
                LocalExpiresAt = apiData.LocalExpiresAt,
                Data = new IpInsight
                {
                    Coordinates = apiData.Data.LocationParsed,
                    Country = apiData.Data.Country,
                    CountryCode = apiData.Data.CountryCode,
                    IsProtected = apiData.Data.Protected ?? false,
                    Ip = apiData.Data.IpParsed
                }
            };
        }

        public async Task<Expiring<ThreatBlockConfiguration>> GetThreatBlockDns(CancellationToken cancellation = default)
        {
            // The endpoint returns a list of address strings rather than a DNS object; the Map
            // overload below picks the servers from it.
            var apiData = await Get<Expiring<List<IpString>>>("/v1/dns/cybersec", null, new ExpiringDataDeserializer<List<IpString>>(_log, _dateTime), cancellation);
            return Map(apiData);
        }

        private string ToClientApiString(VpnTechnology protocol)
        {
            // Serializes the mapped protocol as JSON with the SDK's settings and strips the
            // surrounding double quotes, so a value serialized as "x" is sent as x.
            return JsonConvert.SerializeObject(Map(protocol), ClientApiFormats.JsonSettings).Trim('\"');
        }

        /// <summary>
        /// Only list position matters: the first entry becomes primary DNS and the second
        /// secondary, so a list of three addresses drops the third. With a single entry, the
        /// secondary lookup passes null to IpParser.Parse.
        /// </summary>
        private static Expiring<ThreatBlockConfiguration> Map(Expiring<List<IpString>> ipStrings)
        {
            return new Expiring<ThreatBlockConfiguration>
            {
                ExpiresIn = ipStrings.ExpiresIn,
                LocalExpiresAt = ipStrings.LocalExpiresAt,
                Data = new ThreatBlockConfiguration
                {
                    DnsServers = new DnsServers
                    {
                        PrimaryDns = IpParser.Parse(ipStrings.Data.FirstOrDefault()?.IpAddress),
                        SecondaryDns = IpParser.Parse(ipStrings.Data.Skip(1).FirstOrDefault()?.IpAddress),
                    }
                }
            };
        }
    }
}
