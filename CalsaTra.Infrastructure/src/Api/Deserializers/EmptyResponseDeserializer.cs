/*
 * Deserializer for calls whose body is not needed. It ignores the response and returns one cached
 * completed task, so every caller shares the same EmptyResponse instance.
 */
using System.Net.Http;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Managers;
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api.Deserializers
{
    public class EmptyResponseDeserializer : IDeserializer<EmptyResponse>
    {
        private static readonly Task<EmptyResponse> _result = Task.FromResult(new EmptyResponse());

        public Task<EmptyResponse> Deserialize(HttpResponseMessage _)
        {
            return _result;
        }
    }
}
