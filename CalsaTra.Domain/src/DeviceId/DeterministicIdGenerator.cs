/*
 * Derives a stable GUID by hashing "source|material" with SHA-256, so the same inputs always give
 * the same ID; null or empty material gives null.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CalsaTra.Domain.DeviceId
{
    public static class DeterministicIdGenerator {
        public static Guid? Fingerprint(string source, string material) {
            if (string.IsNullOrEmpty(material)) {
                return null;
            }

            using (var sha = SHA256.Create()) {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source + "|" + material));
                var guidBytes = new byte[16];
                Array.Copy(hash, guidBytes, guidBytes.Length);
                // Sets the version nibble to 4 and the RFC 4122 variant bits; in the .NET byte
                // layout, byte 7 is the high byte of the version field.
                guidBytes[7] = (byte) ((guidBytes[7] & 0x0F) | 0x40);
                guidBytes[8] = (byte) ((guidBytes[8] & 0x3F) | 0x80);
                return new Guid(guidBytes);
            }
        }
    }
}
