/*
 * Turns the machine's SMBIOS serial into a device id. ReadFirstUsableSerial queries the BIOS
 * serial and then the baseboard serial through WmiReader, and it keeps the first value that
 * Normalize accepts. Generate runs that lookup under SafeHardwareReader's timeout. It then passes
 * the result, which may be null, to DeterministicIdGenerator.Fingerprint together with the
 * "OEM-SERIAL" source tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.DeviceId;

namespace CalsaTra.Infrastructure.DeviceId
{
    public class OemSerialDeviceIdGenerator : IOemSerialDeviceIdGenerator
    {
        /// <summary>
        /// Source tag handed to Fingerprint together with the serial.
        /// </summary>
        private const string Source = "OEM-SERIAL";

        // A motherboard with a factory default or a missing serial is common,
        // such a value would identify the model instead of the device.
        private static readonly HashSet<string> Placeholders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "0123456789", "123456789", "1234567890", "NONE", "N/A", "NA", "NOT APPLICABLE", "NOT SPECIFIED",
            "NOT AVAILABLE", "NOT PRESENT", "UNKNOWN", "INVALID", "DEFAULT", "DEFAULT STRING",
            "TO BE FILLED BY O.E.M.", "TO BE FILLED BY O.E.M", "TO BE FILLED BY OEM", "FILLED BY OEM",
            "SYSTEM SERIAL NUMBER", "BASE BOARD SERIAL NUMBER", "BASEBOARD SERIAL NUMBER",
            "CHASSIS SERIAL NUMBER", "MODULE SERIAL NUMBER", "TYPE2 - BOARD SERIAL NUMBER",
            "SERIAL NUMBER", "SERIAL", "SYSTEM MANUFACTURER", "OEM", "EVAL", "SKU"
        };

        /// <summary>
        /// Order matters: the baseboard serial is consulted only when the BIOS serial is rejected.
        /// </summary>
        private static readonly (string wmiClass, string wmiProperty)[] SerialFields =
        {
            ("Win32_BIOS", "SerialNumber"),
            ("Win32_BaseBoard", "SerialNumber")
        };

        private readonly ILog _log;

        public OemSerialDeviceIdGenerator(ILog log)
        {
            _log = log;
        }

        public Guid? Generate()
        {
            // The result is null on timeout, on an exception, or when neither field yields a
            // usable serial.
            var serial = SafeHardwareReader.ReadWithTimeout(_log, "SMBIOS OEM serial", ReadFirstUsableSerial);
            if (serial != null)
            {
                _log.Info("Device id generated from the SMBIOS OEM serial");
            }

            // Fingerprint receives the serial even when it is null.
            return DeterministicIdGenerator.Fingerprint(Source, serial);
        }

        /// <summary>
        /// Trims the value, then rejects empty strings, placeholders (compared case-insensitively)
        /// and strings made of one repeated character. For example, " 0000000 " becomes "0000000"
        /// and is rejected, " to be filled by o.e.m. " is rejected, and " ABC123 " becomes
        /// "ABC123".
        /// </summary>
        public static string Normalize(string value)
        {
            var serial = value?.Trim();

            if (string.IsNullOrEmpty(serial)
                || Placeholders.Contains(serial)
                || serial.All(c => c == serial[0]))
            {
                return null;
            }

            return serial;
        }

        private string ReadFirstUsableSerial()
        {
            // Select is lazy, so FirstOrDefault stops after the BIOS query when it gives a usable
            // serial, and the baseboard is queried only otherwise.
            return SerialFields
                .Select(f => Normalize(WmiReader.Query(_log, f.wmiClass, f.wmiProperty)))
                .FirstOrDefault(s => s != null);
        }
    }
}
