namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// Third-party sign-in providers only.
    /// </summary>
    public enum AuthenticationProvider
    {
        Google = 0,
        AzureAd = 1,
        Okta = 2,
        OneLogin = 3,
        Jumpcloud = 4
    }
}
