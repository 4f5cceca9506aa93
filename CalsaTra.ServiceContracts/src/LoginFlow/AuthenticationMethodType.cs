/*
 * Sign-in methods with explicit values. Unknown is -1, and Okta is 3 here but 2 in
 * AuthenticationProvider.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalsaTra.ServiceContracts.LoginFlow
{
    public enum AuthenticationMethodType
    {
        Unknown = -1,
        Google = 0,
        EmailPassword = 1,
        AzureAd = 2,
        Okta = 3,
        OneLogin = 4,
        Jumpcloud = 5,
    }
}
