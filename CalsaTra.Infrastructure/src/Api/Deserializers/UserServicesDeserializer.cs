/*
 * Reads a response listing the SDK's user service records, with its expiry, and maps each record
 * to the domain UserService. The lifetime is copied unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Managers;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api.Deserializers
{
    public class UserServicesDeserializer : IDeserializer<Expiring<List<UserService>>>
    {
        private readonly IDeserializer<Expiring<List<DalnoTro.ClientApiSdk.Models.UserService>>> _baseDeserializer;

        public UserServicesDeserializer(ILog log, IDateTime dateTime)
        {
            _baseDeserializer = new ExpiringDataDeserializer<List<DalnoTro.ClientApiSdk.Models.UserService>>(log, dateTime);
        }

        public async Task<Expiring<List<UserService>>> Deserialize(HttpResponseMessage response)
        {
            var expiring = await _baseDeserializer.Deserialize(response);

            return new Expiring<List<UserService>>
            {
                ExpiresIn = expiring.ExpiresIn,
                LocalExpiresAt = expiring.LocalExpiresAt,
                Data = expiring.Data.Select(us =>
                    new UserService
                    {
                        ExpiresAt = us?.ExpiresAt,
                        IgnoreExpiresAt = us?.IgnoreExpiresAt,
                        ServiceIdentifier = us?.Service?.Identifier
                    }
                ).ToList()
            };
        }
    }
}
