using CalsaTra.Common.Domain.Encryption;

namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// Secrets are kept as B2BSecureString rather than plain strings.
    /// </summary>
    public class ServiceCredentials
    {
        public B2BSecureString Username { get; set; }
        public B2BSecureString Password { get; set; }
    }

    /// <summary>
    /// Comparisons of service credentials.
    /// </summary>
    public static class ServiceCredentialsExtensions
    {
        /// <summary>
        /// True when both carry the same user name and password, the only parts a VPN connection
        /// uses.
        /// </summary>
        public static bool VpnEquals(this ServiceCredentials credentials, ServiceCredentials other)
            => credentials?.Username == other?.Username && credentials?.Password == other?.Password;
    }
}
