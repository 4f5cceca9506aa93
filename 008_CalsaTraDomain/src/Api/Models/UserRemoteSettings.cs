namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// The settings document of older versions; only looked up to migrate it away.
    /// </summary>
    public class UserRemoteSettings
    {
    }
}
