/*
 * Derives an X25519 shared secret from a base64 client private key and a base64 server public key
 * using BouncyCastle's key agreement.
 */
using System;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Parameters;

namespace DalnoTro.ValsaLiaNetworkSdk
{
    public static class X25519
    {
        public static byte[] ComputeSharedSecret(string clientPrivateKeyBase64, string serverPublicKeyBase64)
        {
            if (clientPrivateKeyBase64 == null || serverPublicKeyBase64 == null)
            {
                // A null in either argument throws, without naming the parameter.
                throw new ArgumentNullException();
            }

            // FromBase64String throws FormatException on malformed input, before any length check
            // is reached.
            byte[] clientPrivateKeyBytes = Convert.FromBase64String(clientPrivateKeyBase64);
            byte[] serverPublicKeyBytes = Convert.FromBase64String(serverPublicKeyBase64);

            // Both keys must decode to exactly 32 bytes; for example, a padded 44-character base64
            // string decodes to 32 bytes.
            if (clientPrivateKeyBytes.Length != X25519PrivateKeyParameters.KeySize || serverPublicKeyBytes.Length != X25519PublicKeyParameters.KeySize)
            {
                throw new System.ArgumentException("Keys must be 32 bytes.");
            }

            var privateKeyParameters = new X25519PrivateKeyParameters(clientPrivateKeyBytes, 0);
            var publicKeyParameters = new X25519PublicKeyParameters(serverPublicKeyBytes, 0);

            var agreement = new X25519Agreement();
            agreement.Init(privateKeyParameters);

            // The buffer is sized by the agreement, 32 bytes for X25519, and is filled starting at
            // offset 0.
            var sharedSecret = new byte[agreement.AgreementSize];
            agreement.CalculateAgreement(publicKeyParameters, sharedSecret, 0);

            return sharedSecret;
        }
    }
}
