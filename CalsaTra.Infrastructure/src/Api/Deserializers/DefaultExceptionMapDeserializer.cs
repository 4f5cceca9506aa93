/*
 * Generic deserializer that derives from DefaultDeserializer and passes each response straight to
 * the base implementation. The other deserializers here wrap it to read the raw response body.
 */
using System.Net.Http;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Managers;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.Infrastructure.Api.Deserializers
{
    public class DefaultExceptionMapDeserializer<T> : DefaultDeserializer<T>
        where T : class
    {
        private readonly ILog _log;

        public DefaultExceptionMapDeserializer(ILog log)
        {
            _log = log;
        }

        public override async Task<T> Deserialize(HttpResponseMessage responseBody)
        {
            return await base.Deserialize(responseBody);
        }
    }
}
