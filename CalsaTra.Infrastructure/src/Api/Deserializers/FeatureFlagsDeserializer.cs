/*
 * Reads a response that lists feature flag names as strings, with its expiry, into a T whose Flags
 * collection holds the recognised FeatureFlag values. ExpiringDataDeserializer supplies the string
 * list and the lifetime, which are copied unchanged. Each name then goes through Map, and names
 * that do not parse are skipped.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Managers;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.FeatureFlags;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.FeatureFlags;

namespace CalsaTra.Infrastructure.Api.Deserializers
{
    public class FeatureFlagsDeserializer<T> : IDeserializer<Expiring<T>>
        where T : IFeatureFlagsDto, new()
    {
        private readonly IDeserializer<Expiring<List<string> >> _baseDeserializer;
        private readonly ILog _log;

        public FeatureFlagsDeserializer(ILog log, IDateTime dateTime)
        {
            _log = log;
            _baseDeserializer = new ExpiringDataDeserializer<List<string> >(_log, dateTime);
        }

        public async Task<Expiring<T>> Deserialize(HttpResponseMessage response)
        {
            var expiredData = await this._baseDeserializer.Deserialize(response);

            var expiringData = new Expiring<T>
            {
                ExpiresIn = expiredData.ExpiresIn,
                LocalExpiresAt = expiredData.LocalExpiresAt,
                Data = new T()
            };
            
            // Each parsed name is added once for every time it appears in the response, in list
            // order.
            foreach (var identifier in expiredData.Data)
            {
                var mappedEnum = Map(identifier);
                
                if (mappedEnum.HasValue)
                {
                    FeatureFlag flag = mappedEnum.GetValueOrDefault();
                    expiringData.Data.Flags.Add(flag);
                }

            }

            return expiringData;
        }

        private FeatureFlag? Map(string identifier)
        {
            // Enum.TryParse without the ignoreCase flag is case-sensitive, so a name must match a
            // FeatureFlag member exactly. A failed parse yields null through LogAndReturnUnknown,
            // and the caller skips that name.
            if (!System.Enum.TryParse(identifier, out FeatureFlag featureFlag))
            {
                return this.LogAndReturnUnknown(identifier);
            }

            return featureFlag;
        }

        private FeatureFlag? LogAndReturnUnknown(string identifier)
        {
            return null;
        }
    }
}
