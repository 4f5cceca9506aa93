namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// Answer to a third-party sign-in request: the provider page the user signs in on.
    /// </summary>
    public class OAuthInfo
    {
        public string LoginUrl { get; set; }
    }
}
