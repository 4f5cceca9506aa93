/*
 * Each Create call returns a new, independently generated random secret with its hash.
 */
using CalsaTra.Domain.User;

namespace CalsaTra.Infrastructure.Api
{
    public class Sha256Random69BytesOAuthSecretFactory : IOAuthSecretFactory
    {
        public IOAuthSecret Create()
        {
            return new Sha256Random69BytesOAuthSecret();
        }
    }
}
