/*
 * Fetches the threat-blocking DNS server list as expiring data and reshapes it into a
 * ThreatBlockConfiguration. The response is read as a list of IP strings with expiry fields. Map
 * copies those expiry fields unchanged and parses the first two entries as the primary and
 * secondary DNS servers.
 */
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.ApiFormats;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers;
using DalnoTro.Utils;
using Newtonsoft.Json;
using Melranex.DependencyInjection.Attributes;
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
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Infrastructure.Api
{
    public class ThreatBlockApi : ManagerBase<TokensWith2Fa>, IThreatBlockApi
    {
        private readonly ILog _log;
        private readonly IDateTime _dateTime;

        public ThreatBlockApi([NotNull] Configuration configuration, 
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

        public async Task<Expiring<ThreatBlockConfiguration>> GetThreatBlockDns(CancellationToken cancellation = default)
        {
            // The raw list is deserialized with ExpiringDataDeserializer, which receives the
            // clock, and is then reshaped by Map.
            return Map(await Get<Expiring<List<IpString>>>("/v1/dns/cybersec", deserializer: new ExpiringDataDeserializer<List<IpString>>(_log, _dateTime), cancellationToken: cancellation));
        }

        /// <summary>
        /// Only the first two entries count. For [a, b, c], primary is a, secondary is b, and c is
        /// dropped. A single entry leaves SecondaryDns as IpParser.Parse(null), and an empty list
        /// passes null for both. A null Data list makes FirstOrDefault throw ArgumentNullException.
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
                        SecondaryDns = IpParser.Parse(ipStrings.Data.Skip(1).FirstOrDefault()?.IpAddress)
                    }
                }
            };
        }
    }
}
