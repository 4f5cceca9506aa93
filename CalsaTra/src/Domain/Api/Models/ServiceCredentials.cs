/*
 * Carry nullable B2BSecureString values: a username and password pair, and a token with its
 * refresh token.
 */
using CalsaTra.Common.Domain.Encryption;

namespace CalsaTra.Domain.Api.Models;

public class ServiceCredentials
{
    public B2BSecureString? Username { get; set; }
    public B2BSecureString? Password { get; set; }
}

public class B2BTokens
{
    public B2BSecureString? Token { get; set; }

    public B2BSecureString? RefreshToken { get; set; }
}
