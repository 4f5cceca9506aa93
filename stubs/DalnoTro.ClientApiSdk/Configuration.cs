// Stand-in for the maker's DalnoTro.ClientApiSdk library: only the members this repository calls.
namespace DalnoTro.ClientApiSdk
{
    /// <summary>
    /// The backend hosts: sign-in and token requests go to the auth host, the rest to the API host.
    /// </summary>
    public class Configuration
    {
        public Configuration(string clientId, string authUrl, string apiUrl)
        {
            BaseAuthUrl = authUrl;
            BaseApiUrl = apiUrl;
        }

        public string BaseAuthUrl { get; }

        public string BaseApiUrl { get; }
    }
}
