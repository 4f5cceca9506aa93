/*
 * Builds an OAuth secret from 69 cryptographically random bytes and keeps their SHA-256 digest
 * alongside. Both are set once, at construction.
 */
using System.Security.Cryptography;
using CalsaTra.Domain.User;

namespace CalsaTra.Infrastructure.Api
{
    public class Sha256Random69BytesOAuthSecret : IOAuthSecret
    {
        public Sha256Random69BytesOAuthSecret()
        {
            Secret = new byte[69];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(Secret);
            }

            using (var sha = SHA256.Create())
            {
                // Runs after the fill, so the 32-byte digest covers all 69 random bytes.
                SecretHash = sha.ComputeHash(Secret);
            }
        }

        public byte[] Secret { get; private set; }
        public byte[] SecretHash { get; private set; }
    }
}
