/*
 * Holds a token and a refresh token as B2BSecureString values, plus a Uid string.
 */
using CalsaTra.Common.Domain.Encryption;

namespace CalsaTra.Domain.Api.Models
{
    public class B2BTokens
    {
        public B2BSecureString Token { get; set; }

        public B2BSecureString RefreshToken { get; set; }

        public string Uid { get; set; }
    }
}
