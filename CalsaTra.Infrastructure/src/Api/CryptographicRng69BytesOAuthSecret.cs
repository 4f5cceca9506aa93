/*
 * Fills a 69-byte secret from one shared cryptographic random generator in the constructor and
 * stores its SHA-256 hash beside it. Both arrays are set once per instance.
 */
using System.Security.Cryptography;
using CalsaTra.Domain.User;

namespace CalsaTra.Infrastructure.Api
{
    public class CryptographicRng69BytesOAuthSecret : IOAuthSecret
    {
        private static readonly RNGCryptoServiceProvider _rngCsp = new RNGCryptoServiceProvider();

        public CryptographicRng69BytesOAuthSecret()
        {
            Secret = new byte[69];
            _rngCsp.GetBytes(Secret);

            using (var sha256 = SHA256.Create())
            {
                SecretHash = sha256.ComputeHash(Secret);
            }
        }

        public byte[] Secret { get; }

        public byte[] SecretHash { get; }
    }
}
