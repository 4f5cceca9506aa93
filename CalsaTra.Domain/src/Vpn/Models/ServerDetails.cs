using System;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Vpn.Models
{
    /// <summary>
    /// Pairs an attempt with the server's public key; a ValsaLia attempt requires a non-blank key
    /// and throws otherwise.
    /// </summary>
    public class ServerDetails
    {
        public ServerDetails(string publicKey, ConnectionAttemptInfo connectionAttempt)
        {
            PublicKey = publicKey;
            ConnectionAttempt = connectionAttempt ?? throw new ArgumentNullException(nameof(connectionAttempt));
            
            if (string.IsNullOrWhiteSpace(publicKey) && connectionAttempt.VpnProtocol == VpnTechnology.ValsaLia)
            {
                throw new ArgumentException($"{nameof(publicKey)} must be not empty for {connectionAttempt.VpnProtocol}");
            }
        }

        public string PublicKey { get; }
        public ConnectionAttemptInfo ConnectionAttempt { get; }
    }
}
