/*
 * Converts tokens between TokensWith2Fa, the API form with plain strings, and B2BTokens, the
 * domain form with B2BSecureString values, copying Uid unchanged. ToApi turns a missing Option
 * into None and otherwise converts each secure string back to string. Both directions rely on
 * explicit conversions between string and B2BSecureString. TokensWith2Fa adds Uid to the SDK's
 * Tokens.
 */
using DalnoTro.ClientApiSdk.Models;
using CalsaTra.Common.Domain.Encryption;
using CalsaTra.Domain.Api.Models;
using DalnoTro.Utils;

namespace CalsaTra.Infrastructure.Api.Models
{
    public static class TokenConvertExtensions
    {
        public static B2BTokens ToB2B(this TokensWith2Fa tokens)
        {
            return new B2BTokens
            {
                Token = (B2BSecureString)tokens.Token,
                RefreshToken = (B2BSecureString)tokens.RefreshToken,
                Uid = tokens.Uid
            };
        }

        public static Option<TokensWith2Fa> ToApi(this Option<B2BTokens> tokens)
        {
            if (!tokens.HasValue)
            {
                return Option<TokensWith2Fa>.None;
            }
            return (Option<TokensWith2Fa>)new TokensWith2Fa
            {
                Token = (string)tokens.Value.Token,
                RefreshToken = (string)tokens.Value.RefreshToken,
                Uid = tokens.Value.Uid
            };
        }
    }

    public class TokensWith2Fa : Tokens
    {
        public string Uid { get; set; }
    }
}
