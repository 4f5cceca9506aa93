using System;
using System.Collections.Generic;
using System.Linq;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.DeviceId;

namespace CalsaTra.Infrastructure.DeviceId
{
    // Device id derived from the SMBIOS system UUID.
    public class SmbiosUuidDeviceIdGenerator : ISmbiosUuidDeviceIdGenerator
    {
        // Fixed namespace: must stay identical across versions and users so the
        // fingerprint remains a pure function of the SMBIOS UUID.
        private const string Source = "SMBIOS-UUID";

        // Generic fill-ins firmware ships when the DMI record is not programmed.
        private static readonly HashSet<String> Placeholders = new HashSet<String>(StringComparer.OrdinalIgnoreCase)
        {
            "00000000-0000-0000-0000-000000000000",
            "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF",
            "03000200-0400-0500-0006-000700080009",
            "00020003-0004-0005-0006-000700080009",
            "12345678-1234-5678-1234-567812345678",
            "00112233-4455-6677-8899-AABBCCDDEEFF",
        };

        private readonly ILog _log;

        public SmbiosUuidDeviceIdGenerator(ILog log)
        {
            _log = log;
        }

        public Guid? Generate()
        {
            // An unreadable, missing or placeholder UUID all become null here, so only a real UUID
            // reaches the fingerprint.
            var smbiosUuid = Normalize( SafeHardwareReader.ReadWithTimeout(
                _log,
                "SMBIOS system UUID",
                () => WmiReader.Query( _log, "Win32_ComputerSystemProduct", "UUID" ) ) );

            if ( smbiosUuid is null )
            {
                return null;
            }

            _log.Info( "Device id generated from the SMBIOS system UUID" );

            // The upper-case canonical form is hashed. Differently cased or padded reads of the
            // same UUID therefore give the same id.
            return DeterministicIdGenerator.Fingerprint( Source, smbiosUuid );
        }

        // A real UUID: not filled with one repeated byte and not a recognised
        // firmware fill-in.
        public static string Normalize( string value )
        {
            var trimmed = value?.Trim();

            if ( string.IsNullOrEmpty( trimmed ) || !Guid.TryParse( trimmed, out var guid ) )
            {
                return null;
            }

            // All-same-byte values such as all zeros or all FF are rejected through this check,
            // not the list. The list only needs the patterned fill-ins.
            var bytes = guid.ToByteArray();
            // The "D" upper-case form matches the list entries. The set also ignores case.
            var canonical = guid.ToString( "D" ).ToUpperInvariant();

            if ( bytes.All( b => b == bytes[0] ) || Placeholders.Contains( canonical ) )
            {
                return null;
            }

            return canonical;
        }
    }
}
