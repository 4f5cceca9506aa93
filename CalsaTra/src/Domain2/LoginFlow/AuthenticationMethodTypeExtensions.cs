/*
 * Maps each authentication method type to the provider of the same name, with one case per value.
 */
using System;
using JetBrains.Annotations;

namespace CalsaTra.Domain2.LoginFlow;

public static class AuthenticationMethodTypeExtensions
{
    public static AuthenticationProvider ToAuthenticationProvider(this AuthenticationMethodType authenticationMethodType)
    {
        switch (authenticationMethodType)
        {
            case AuthenticationMethodType.Google:
                return AuthenticationProvider.Google;
            case AuthenticationMethodType.AzureAd:
                return AuthenticationProvider.AzureAd;
            case AuthenticationMethodType.Okta:
                return AuthenticationProvider.Okta;
            case AuthenticationMethodType.OneLogin:
                return AuthenticationProvider.OneLogin;
            case AuthenticationMethodType.Jumpcloud:
                return AuthenticationProvider.Jumpcloud;
            // Any other value, including an out-of-range cast of the enum, throws
            // ArgumentOutOfRangeException instead of returning a default provider.
            default:
                throw new ArgumentOutOfRangeException(nameof(authenticationMethodType), authenticationMethodType, null);
        }
    }
}
