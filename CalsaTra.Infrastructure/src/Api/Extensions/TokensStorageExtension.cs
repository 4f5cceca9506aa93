using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User;
using CalsaTra.Domain.User.Events;
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api.Extensions
{
    /// <summary>
    /// Keeps the signed-in user's tokens in memory for the API clients and in the app-context
    /// repository across restarts; every save announces the new tokens, every delete announces the
    /// sign-out.
    /// </summary>
    public class TokensStorageExtension : ITokensStorageExtension<TokensWith2Fa>, IApiTokens
    {
        private readonly IAppContextRepository _repository;
        private readonly IEvents _events;
        private Option<TokensWith2Fa> _tokens;

        public TokensStorageExtension(IAppContextRepository repository, IEvents events)
        {
            _repository = repository;
            _events = events;
        }

        /// <summary>
        /// Completes at once, so a request started without awaiting still carries the tokens held
        /// at its start.
        /// </summary>
        public Task<Option<TokensWith2Fa>> Get() => Task.FromResult(_tokens);

        public async Task Save(TokensWith2Fa tokens)
        {
            _tokens = (Option<TokensWith2Fa>)tokens;
            var b2bTokens = tokens.ToB2B();
            await _repository.Overwrite((Option<B2BTokens>)b2bTokens);
            await _events.Publish(new TokensChangedEvent(b2bTokens));
        }

        public async Task Delete()
        {
            _tokens = Option<TokensWith2Fa>.None;
            await _repository.Delete<B2BTokens>();
            await _events.Publish(new TokensDeletedEvent());
        }

        public async Task<bool> LoadFromRepository()
        {
            var stored = await _repository.Get<B2BTokens>();
            _tokens = stored.ToApi();
            if (stored.HasValue)
            {
                await _events.Publish(new TokensChangedEvent(stored.Value));
            }
            return stored.HasValue;
        }
    }
}
