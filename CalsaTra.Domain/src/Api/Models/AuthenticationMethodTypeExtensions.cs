/*
 * Converts an AuthenticationMethodType to the AuthenticationProvider of the same name.
 */
using System;

namespace CalsaTra.Domain.Api.Models
{
    public static class AuthenticationMethodTypeExtensions
    {
        public static AuthenticationProvider ToAuthenticationProvider(
            this AuthenticationMethodType authenticationMethodType)
        {
            // Google, AzureAd, Okta, OneLogin and Jumpcloud each map one to one. Any other value,
            // such as an integer cast to the enum, throws ArgumentOutOfRangeException carrying
            // that value.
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
                default:
                    throw new ArgumentOutOfRangeException(nameof(authenticationMethodType), authenticationMethodType,
                        null);
            }
        }
    }
}
