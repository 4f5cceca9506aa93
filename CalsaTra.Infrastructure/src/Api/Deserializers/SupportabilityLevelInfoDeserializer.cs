/*
 * Reads a supportability response with its expiry and converts it to SupportabilityLevelInfo.
 * ExpiringDataDeserializer parses the private response shape and the lifetime. The lifetime is
 * copied as is, the status becomes Level, and the version string is parsed into
 * MinSupportedVersion.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Managers;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Infrastructure.Api.Deserializers
{
    public class SupportabilityLevelInfoDeserializer : IDeserializer<Expiring<SupportabilityLevelInfo>>
    {
        private readonly ExpiringDataDeserializer<SupportabilityLevelInfoResponse> _expiringDeserializer;

        public SupportabilityLevelInfoDeserializer(ILog log, IDateTime dateTime)
        {
            _expiringDeserializer = new ExpiringDataDeserializer<SupportabilityLevelInfoResponse>(log, dateTime);
        }

        public async Task<Expiring<SupportabilityLevelInfo>> Deserialize(HttpResponseMessage response)
        {
            var expiring = await _expiringDeserializer.Deserialize(response);

            return new Expiring<SupportabilityLevelInfo>
            {
                ExpiresIn = expiring.ExpiresIn,
                LocalExpiresAt = expiring.LocalExpiresAt,
                Data = new SupportabilityLevelInfo
                {
                    Level = expiring.Data.Status,
                    MinSupportedVersion = Version.TryParse(expiring.Data.SupportedVersion, out var version)
                        ? version
                        : Option<Version>.None
                }
            };
        }

        /// <summary>
        /// Shape of the response body. The base deserializer reads Status straight into a
        /// SupportabilityLevel value.
        /// </summary>
        private class SupportabilityLevelInfoResponse
        {
            public SupportabilityLevel Status { get; set; }
            public string SupportedVersion { get; set; }
        }
    }
}
