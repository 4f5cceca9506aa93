/*
 * Sign-in methods an organization offers; includes EmailPassword, and the zero value is Google.
 */
namespace CalsaTra.Domain2.LoginFlow
{
    public enum AuthenticationMethodType
    {
        Unknown = -1,
        Google = 0,
        EmailPassword = 1,
        AzureAd = 2,
        Okta = 3,
        OneLogin = 4,
        Jumpcloud = 5
    }
}
