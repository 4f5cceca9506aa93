// Stand-in for the maker's DalnoTro.ClientApiSdk library: only the members this repository calls.
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace DalnoTro.ClientApiSdk.ApiFormats
{
    /// <summary>
    /// The backend's JSON: snake_case member names and enums written as snake_case strings
    /// (OpenvpnUdp is "openvpn_udp"); dictionary keys are kept as they are.
    /// </summary>
    public static class ClientApiFormats
    {
        public static JsonSerializerSettings JsonSettings { get; } = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
            Converters = { new StringEnumConverter(new SnakeCaseNamingStrategy()) },
        };
    }
}
