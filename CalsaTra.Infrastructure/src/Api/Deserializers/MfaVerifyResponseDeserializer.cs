/*
 * Reads a multi-factor verification response and returns only its recovery codes as plain strings.
 * It takes the Code of each RecoveryCodes item in order, so the result has the same length as that
 * collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Managers;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api.Deserializers
{
    public class MfaVerifyResponseDeserializer : IDeserializer<List<string>>
    {
        private readonly IDeserializer<MfaVerifyResponse> _baseDeserializer;

        public MfaVerifyResponseDeserializer(ILog log)
        {
            _baseDeserializer = new DefaultExceptionMapDeserializer<MfaVerifyResponse>(log);
        }

        public async Task<List<string>> Deserialize(HttpResponseMessage response)
        {
            return (await _baseDeserializer.Deserialize(response)).RecoveryCodes.Select(rc => rc.Code).ToList();
        }
    }
}
