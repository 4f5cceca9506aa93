// Stand-in for the maker's DalnoTro.ClientApiSdk library: only the members this repository calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.ApiFormats;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Models;
using Newtonsoft.Json;

namespace DalnoTro.ClientApiSdk.Managers
{
    /// <summary>
    /// Sends requests to one host through the custom handlers, then the exception map, then the
    /// bearer token (renewed once on 401 when a refresh extension is given), then the final
    /// handler. Relative request paths are resolved against the host.
    /// </summary>
    public class ManagerBase<TTokens> where TTokens : Tokens
    {
        private readonly Uri _baseUri;
        private readonly HttpClient _httpClient;

        protected ManagerBase(Configuration configuration,
            Uri baseUri,
            ITokensStorageExtension<TTokens> tokensStorageExtension,
            TokensRefreshExtension<TTokens> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory)
        {
            TokensStorage = tokensStorageExtension;
            _baseUri = baseUri;
            _httpClient = HttpPipeline.Create(customHandlersFactory,
                new ExceptionMapHandler(exceptionMapExtension, isTokensRefresh: false),
                new TokensHandler<TTokens>(tokensStorageExtension, tokensRefreshExtension));
        }

        protected ITokensStorageExtension<TTokens> TokensStorage { get; }

        protected Task<T> Get<T>(string path,
            Dictionary<string, string> query = null,
            IDeserializer<T> deserializer = null,
            CancellationToken cancellationToken = default)
        {
            if (query?.Count > 0)
            {
                path += (path.Contains('?') ? "&" : "?") + string.Join("&",
                    query.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value ?? string.Empty)));
            }

            return Send(new HttpRequestMessage(HttpMethod.Get, path), deserializer, cancellationToken);
        }

        protected async Task<T> Send<T>(HttpRequestMessage request,
            IDeserializer<T> deserializer = null,
            CancellationToken cancellationToken = default)
        {
            // On Unix a path such as "/v1/tokens" parses as an absolute file URI.
            var uri = request.RequestUri;
            if (!uri.IsAbsoluteUri || (uri.IsFile && uri.OriginalString.StartsWith("/")))
            {
                request.RequestUri = new Uri(_baseUri, uri.OriginalString);
            }

            using var response = await _httpClient.SendAsync(request, cancellationToken);
            var result = deserializer != null
                ? await deserializer.Deserialize(response)
                : await JsonBody.Read<T>(response);
            await OnResponseRead(result);
            return result;
        }

        protected HttpContent ConvertToHttpContent(object body)
        {
            return new StringContent(JsonConvert.SerializeObject(body, ClientApiFormats.JsonSettings), Encoding.UTF8, "application/json");
        }

        private protected virtual Task OnResponseRead<T>(T result)
        {
            return Task.CompletedTask;
        }
    }

    public interface IDeserializer<T>
    {
        Task<T> Deserialize(HttpResponseMessage response);
    }

    /// <summary>
    /// Reads the body as JSON in the backend's format; an error status throws ApiRequestException.
    /// </summary>
    public class DefaultDeserializer<T> : IDeserializer<T> where T : class
    {
        public virtual async Task<T> Deserialize(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                throw await Exceptions.Base.ApiRequestException.FromResponse(response);
            }

            return await JsonBody.Read<T>(response);
        }
    }

    internal static class JsonBody
    {
        public static async Task<T> Read<T>(HttpResponseMessage response)
        {
            var text = response.Content == null ? null : await response.Content.ReadAsStringAsync();
            return string.IsNullOrWhiteSpace(text) ? default : JsonConvert.DeserializeObject<T>(text, ClientApiFormats.JsonSettings);
        }
    }

    internal static class HttpPipeline
    {
        /// <summary>
        /// Chains the custom handlers (outermost) and the SDK's handlers in front of the final
        /// handler.
        /// </summary>
        public static HttpClient Create(ICustomHandlersFactory customHandlersFactory, params DelegatingHandler[] sdkHandlers)
        {
            HttpMessageHandler handler = customHandlersFactory?.CreateFinalMessageHandler() ?? new HttpClientHandler();
            var customHandlers = customHandlersFactory?.CreateCustomHandlers() ?? Enumerable.Empty<DelegatingHandler>();
            foreach (var delegatingHandler in customHandlers.Concat(sdkHandlers).Reverse())
            {
                delegatingHandler.InnerHandler = handler;
                handler = delegatingHandler;
            }

            return new HttpClient(handler);
        }
    }

    /// <summary>
    /// Throws what the ExceptionMapExtension makes of a response with an error status.
    /// </summary>
    internal class ExceptionMapHandler : DelegatingHandler
    {
        private readonly ExceptionMapExtension _exceptionMapExtension;
        private readonly bool _isTokensRefresh;

        public ExceptionMapHandler(ExceptionMapExtension exceptionMapExtension, bool isTokensRefresh)
        {
            _exceptionMapExtension = exceptionMapExtension ?? new ExceptionMapExtension();
            _isTokensRefresh = isTokensRefresh;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                return response;
            }

            using (response)
            {
                throw _exceptionMapExtension.Map(await Exceptions.Base.ApiRequestException.FromResponse(response, _isTokensRefresh));
            }
        }
    }

    /// <summary>
    /// Adds "Authorization: Bearer {token}" while tokens are stored; on 401 renews them once and
    /// sends the request again.
    /// </summary>
    internal class TokensHandler<TTokens> : DelegatingHandler where TTokens : Tokens
    {
        private readonly ITokensStorageExtension<TTokens> _tokensStorageExtension;
        private readonly TokensRefreshExtension<TTokens> _tokensRefreshExtension;

        public TokensHandler(ITokensStorageExtension<TTokens> tokensStorageExtension, TokensRefreshExtension<TTokens> tokensRefreshExtension)
        {
            _tokensStorageExtension = tokensStorageExtension;
            _tokensRefreshExtension = tokensRefreshExtension;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var tokens = _tokensStorageExtension == null ? default : await _tokensStorageExtension.Get();
            if (!tokens.HasValue || tokens.Value.Token == null)
            {
                return await base.SendAsync(request, cancellationToken);
            }

            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", tokens.Value.Token);
            var response = await base.SendAsync(request, cancellationToken);
            if (response.StatusCode != System.Net.HttpStatusCode.Unauthorized
                || _tokensRefreshExtension == null
                || tokens.Value.RefreshToken == null)
            {
                return response;
            }

            response.Dispose();
            var renewed = await _tokensRefreshExtension.Refresh(tokens.Value, cancellationToken);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", renewed.Token);
            return await base.SendAsync(request, cancellationToken);
        }
    }
}

namespace DalnoTro.ClientApiSdk.Managers.Authentication
{
    /// <summary>
    /// Talks to the auth host. A response read as TTokens is stored as the signed-in tokens;
    /// sign-in requests are not retried with renewed tokens.
    /// </summary>
    public class AuthenticationManager<TTokens> : ManagerBase<TTokens> where TTokens : Tokens
    {
        public AuthenticationManager(Configuration configuration,
            ITokensStorageExtension<TTokens> tokensStorageExtension,
            TokensRefreshExtension<TTokens> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory)
            : base(configuration, new Uri(configuration.BaseAuthUrl), tokensStorageExtension, null,
                exceptionMapExtension, customHandlersFactory)
        {
        }

        /// <summary>
        /// Forgets the stored tokens; revoking them on the server is the caller's request.
        /// </summary>
        public Task Logout()
        {
            return TokensStorage.Delete();
        }

        private protected override Task OnResponseRead<T>(T result)
        {
            return result is TTokens tokens ? TokensStorage.Save(tokens) : Task.CompletedTask;
        }
    }
}

namespace DalnoTro.ClientApiSdk.Managers.Users
{
    /// <summary>
    /// The signed-in user: GET /v1/users/current and GET /v1/users/services/credentials on the API
    /// host.
    /// </summary>
    public class UsersManager<TTokens> : ManagerBase<TTokens> where TTokens : Tokens
    {
        public UsersManager(Configuration configuration,
            ITokensStorageExtension<TTokens> tokensStorageExtension,
            TokensRefreshExtension<TTokens> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory)
            : base(configuration, new Uri(configuration.BaseApiUrl), tokensStorageExtension, tokensRefreshExtension,
                exceptionMapExtension, customHandlersFactory)
        {
        }

        public Task<Me> GetMe(CancellationToken cancellationToken = default)
        {
            return Get<Me>("/v1/users/current", cancellationToken: cancellationToken);
        }

        public Task<T> GetServicesCredentials<T>(IDeserializer<T> deserializer = null, CancellationToken cancellationToken = default)
        {
            return Get("/v1/users/services/credentials", null, deserializer, cancellationToken);
        }
    }
}

namespace DalnoTro.ClientApiSdk.Managers.Ip
{
    /// <summary>
    /// IP insights of the caller's public address: GET /v1/ip/insights on the API host.
    /// </summary>
    public class IpManager<TTokens> : ManagerBase<TTokens> where TTokens : Tokens
    {
        public IpManager(Configuration configuration,
            ITokensStorageExtension<TTokens> tokensStorageExtension,
            TokensRefreshExtension<TTokens> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory)
            : base(configuration, new Uri(configuration.BaseApiUrl), tokensStorageExtension, tokensRefreshExtension,
                exceptionMapExtension, customHandlersFactory)
        {
        }

        public Task<T> GetIpInsights<T>(Dictionary<string, string> query = null, IDeserializer<T> deserializer = null,
            CancellationToken cancellationToken = default)
        {
            return Get("/v1/ip/insights", query, deserializer, cancellationToken);
        }
    }
}
