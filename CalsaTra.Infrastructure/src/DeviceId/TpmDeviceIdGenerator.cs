/*
 * Derives a device id from the TPM endorsement key. Generate reads the key through
 * SafeHardwareReader.ReadWithTimeout. It rejects the material if it is missing, shorter than 32
 * bytes or one repeated byte. Otherwise it passes the Base64 form, together with the fixed source
 * tag, to DeterministicIdGenerator.Fingerprint. The reader opens ncrypt's platform crypto provider
 * and queries each endorsement property with a size-then-data call pair. It returns the first
 * non-empty result, or null if the open fails or no property yields bytes.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.DeviceId;

namespace CalsaTra.Infrastructure.DeviceId
{
    // TPM endorsement key read through the platform crypto provider of ncrypt.
    public class TpmDeviceIdGenerator : ITpmDeviceIdGenerator
    {
        // Fixed namespace: must stay identical across versions and users.
        private const string Source = "TPM-EK";
        private const string PlatformCryptoProvider = "Microsoft Platform Crypto Provider";
        /// <summary>
        /// Passed as dwFlags on every NCryptGetProperty call, so the provider is asked not to show
        /// any UI while reading.
        /// </summary>
        private const uint NcryptSilentFlag = 0x40;
        private const int MinimumKeyLength = 32;

        // Tried in order; the first non-empty property wins.
        private static readonly string[] EndorsementProperties =
            { "PCP_EKPUB", "PCP_EKNVCERT", "PCP_EKCERT" };

        private readonly ILog _log;

        public TpmDeviceIdGenerator(ILog log)
        {
            _log = log;
        }

        public Guid? Generate()
        {
            var ekMaterial = SafeHardwareReader.ReadWithTimeout(
                _log,
                "TPM endorsement key",
                TryReadEndorsementKey );

            if ( !IsDeviceUnique( ekMaterial ) )
            {
                return null;
            }

            _log.Info( "Device id generated from the TPM endorsement key" );

            // The bytes are Base64-encoded because Fingerprint takes a string, and identical key
            // bytes give an identical string.
            return DeterministicIdGenerator.Fingerprint( Source, Convert.ToBase64String( ekMaterial ) );
        }

        // A usable fingerprint needs key material with actual entropy. An absent,
        // too short or same-byte-filled key yields no id.
        public static bool IsDeviceUnique( byte[] endorsementKey )
        {
            return endorsementKey is not null
                && endorsementKey.Length >= MinimumKeyLength
                && endorsementKey.Any( b => b != endorsementKey[0] );
        }

        private byte[] TryReadEndorsementKey()
        {
            var opened = NCryptOpenStorageProvider(
                out SafeNCryptProviderHandle provider,
                PlatformCryptoProvider,
                0 );

            // The handle is disposed on every path, including the one where the open call returned
            // an error.
            using ( provider )
            {
                // A nonzero return is a failure status. It is logged as eight hex digits before
                // giving up on TPM identity.
                if ( opened != 0 )
                {
                    _log.Info( string.Format( "Platform crypto provider unavailable (0x{0:X8}), no TPM identity", opened ) );

                    return null;
                }

                // Select is lazy, so FirstOrDefault stops at the first property that returns bytes
                // and never queries the later ones.
                var ekMaterial = EndorsementProperties
                    .Select( p => TryGetProperty( provider, p ) )
                    .FirstOrDefault( v => v is not null && v.Length > 0 );

                if ( ekMaterial is null )
                {
                    _log.Info( "Platform crypto provider exposed no endorsement key" );
                }

                return ekMaterial;
            }
        }

        // Any failure resolves to null.
        private static byte[] TryGetProperty( SafeNCryptProviderHandle provider, string property )
        {
            uint size;

            // The first call passes a null buffer and zero length only to learn the required size.
            // A failure status or a zero size ends the read.
            if ( NCryptGetProperty( provider, property, null, 0, out size, NcryptSilentFlag ) != 0 || size == 0 )
            {
                return null;
            }

            var buffer = new byte[size];

            if ( NCryptGetProperty( provider, property, buffer, size, out size, NcryptSilentFlag ) != 0 )
            {
                return null;
            }

            // The second call may report fewer bytes than the first. For example, a size of 300
            // followed by 280 trims the buffer to 280 bytes.
            if ( size < buffer.Length )
            {
                Array.Resize( ref buffer, (int) size );
            }

            return buffer;
        }

        /// <summary>
        /// CharSet.Unicode marshals the provider and property names as UTF-16, as the ncrypt
        /// functions expect.
        /// </summary>
        [DllImport( "ncrypt.dll", CharSet = CharSet.Unicode )]
        private static extern int NCryptOpenStorageProvider( out SafeNCryptProviderHandle phProvider, string pszProviderName, uint dwFlags );

        [DllImport( "ncrypt.dll", CharSet = CharSet.Unicode )]
        private static extern int NCryptGetProperty( SafeNCryptProviderHandle hObject, string pszProperty, byte[] pbOutput, uint cbOutput, out uint pcbResult, uint dwFlags );
    }
}
