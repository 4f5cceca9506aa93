/*
 * Providers numbered from 0 with no email-password entry, so their values don't match
 * AuthenticationMethodType.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalsaTra.ServiceContracts.LoginFlow
{
    public enum AuthenticationProvider
    {
        Google = 0,
        AzureAd = 1,
        Okta = 2,
        OneLogin = 3,
        Jumpcloud = 4,
    }
}
