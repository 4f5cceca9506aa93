// Stand-in for the maker's DalnoTro.ClientApiSdk library: only the members this repository calls.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Exceptions.Base;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers;
using DalnoTro.ClientApiSdk.Models;
using DalnoTro.Utils;

namespace DalnoTro.ClientApiSdk.Extensions.Custom
{
    /// <summary>
    /// Supplies the handlers every request goes through. Each call returns new instances.
    /// </summary>
    public interface ICustomHandlersFactory
    {
        /// <summary>The handler that talks to the network.</summary>
        HttpClientHandler CreateFinalMessageHandler();

        /// <summary>Handlers put in front of the SDK's own ones, outermost first.</summary>
        IEnumerable<DelegatingHandler> CreateCustomHandlers() => Array.Empty<DelegatingHandler>();
    }
}

namespace DalnoTro.ClientApiSdk.Extensions.Exceptions
{
    /// <summary>
    /// Decides what a failed response throws. The SDK throws its ApiRequestException; a subclass
    /// maps it to the application's own exceptions. It runs inside the handler chain, so the custom
    /// handlers see the exception it returns.
    /// </summary>
    public class ExceptionMapExtension
    {
        public virtual Exception Map(ApiRequestException exception)
        {
            return exception;
        }
    }
}

namespace DalnoTro.ClientApiSdk.Extensions.TokensStorage
{
    /// <summary>
    /// Where the signed-in user's tokens live: read before each request, written after sign-in and
    /// renewal, deleted on logout.
    /// </summary>
    public interface ITokensStorageExtension<TTokens> where TTokens : Tokens
    {
        Task<Option<TTokens>> Get();

        Task Save(TTokens tokens);

        Task Delete();
    }
}

namespace DalnoTro.ClientApiSdk.Extensions.Authentication
{
    /// <summary>
    /// Renews expired tokens: POST {BaseAuthUrl}/v1/tokens/refresh with the form field
    /// refresh_token, answered like a sign-in. Renewals run one at a time; a request that failed
    /// with tokens already renewed by another one just gets the stored tokens. A refused renewal
    /// throws InvalidRefreshTokenException through the ExceptionMapExtension.
    /// </summary>
    public class TokensRefreshExtension<TTokens> where TTokens : Tokens
    {
        private readonly Configuration _configuration;
        private readonly ITokensStorageExtension<TTokens> _tokensStorageExtension;
        private readonly HttpClient _httpClient;
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        public TokensRefreshExtension(Configuration configuration,
            ITokensStorageExtension<TTokens> tokensStorageExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory)
        {
            _configuration = configuration;
            _tokensStorageExtension = tokensStorageExtension;
            _httpClient = HttpPipeline.Create(customHandlersFactory,
                new ExceptionMapHandler(exceptionMapExtension, isTokensRefresh: true));
        }

        public async Task<TTokens> Refresh(TTokens rejected, CancellationToken cancellationToken = default)
        {
            await _lock.WaitAsync(cancellationToken);
            try
            {
                var stored = await _tokensStorageExtension.Get();
                if (!stored.HasValue || stored.Value.Token != rejected.Token)
                {
                    return stored.HasValue ? stored.Value : rejected;
                }

                var request = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(_configuration.BaseAuthUrl), "/v1/tokens/refresh"))
                {
                    Content = new FormUrlEncodedContent(new Dictionary<string, string> { { "refresh_token", rejected.RefreshToken } }),
                };
                TTokens renewed;
                try
                {
                    using var response = await _httpClient.SendAsync(request, cancellationToken);
                    renewed = await JsonBody.Read<TTokens>(response);
                }
                catch (Exception e) when (e is not HttpRequestException && e is not OperationCanceledException)
                {
                    // The backend refused the renewal: the stored tokens are of no use any more.
                    await _tokensStorageExtension.Delete();
                    throw;
                }

                await _tokensStorageExtension.Save(renewed);
                return renewed;
            }
            finally
            {
                _lock.Release();
            }
        }
    }
}
