/*
 * Third-party sign-in providers. The numbering differs from AuthenticationMethodType: for example,
 * AzureAd is 1 here and 2 there.
 */
namespace CalsaTra.Domain2.LoginFlow
{
    public enum AuthenticationProvider
    {
        Google = 0,
        AzureAd = 1,
        Okta = 2,
        OneLogin = 3,
        Jumpcloud = 4
    }
}
