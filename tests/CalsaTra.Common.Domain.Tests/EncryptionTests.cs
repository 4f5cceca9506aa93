/*
 * Checks the encryption helpers through their observable results: B2BSecureString's conversions to
 * and from string and bytes, and its equality by plaintext; and the SecureString extensions that
 * hand UTF-8 bytes to a protect function and decode what an unprotect function returns. The
 * protect and unprotect steps are passed in as plain byte functions, so the tests can see the raw
 * bytes and need no key.
 */
using System;
using System.Net;
using System.Security;
using System.Text;
using CalsaTra.Common.Domain.Encryption;

namespace CalsaTra.Common.Domain.Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void B2BSecureString_RoundTripsAndComparesByPlaintext()
        {
            // Built by implicit conversion from string; two separately built values are compared
            // with ==, which tests that equality goes by text and not by reference.
            B2BSecureString token = "refresh-tøken";
            B2BSecureString sameText = "refresh-tøken";

            Assert.Equal("refresh-tøken", (string)token);
            Assert.Equal("refresh-tøken", token.ToInsecureString());
            Assert.True(token == sameText);
            Assert.False(token == (B2BSecureString)"other");
            Assert.Equal(Encoding.UTF8.GetBytes("refresh-tøken"), token.ToUnprotectedBytes());
        }

        [Fact]
        public void B2BSecureString_NullAndEmptyCiphertext()
        {
            // A null string is expected to convert to a null B2BSecureString. A
            // default-constructed one is a non-null value that casts back to null text yet prints
            // as an empty string.
            B2BSecureString fromNull = (string)null;
            var empty = new B2BSecureString();

            Assert.Null(fromNull);
            Assert.Null((string)empty);
            Assert.Equal(string.Empty, empty.ToString());
            Assert.Empty(empty.ToUnprotectedBytes());
            Assert.True(empty == new B2BSecureString());
            Assert.False(empty == (B2BSecureString)"x");
        }

        [Fact]
        public void SecureString_ProtectsUtf8BytesAndUnprotectsBack()
        {
            var secret = new NetworkCredential("", "pässwörd").SecurePassword;
            byte[] seen = null;

            // The protect function keeps a copy of its input, so the assertion sees the bytes
            // exactly as they were handed over.
            var protectedBytes = secret.ToProtectedBytes(raw => { seen = (byte[])raw.Clone(); return Reverse(raw); });
            var back = protectedBytes.UnprotectToSecureString(Reverse);

            Assert.Equal(Encoding.UTF8.GetBytes("pässwörd"), seen);
            Assert.Equal("pässwörd", new NetworkCredential("", back).Password);
        }

        [Fact]
        public void UnprotectToSecureString_DropsBomAndRejectsInvalidUtf8()
        {
            // The first three bytes are the UTF-8 byte order mark; they are expected to be
            // dropped, leaving only "a".
            var withBom = new byte[] { 0xEF, 0xBB, 0xBF, (byte)'a' };
            Assert.Equal("a", new NetworkCredential("", withBom.UnprotectToSecureString(b => b)).Password);

            // 0xFF never occurs in UTF-8, so decoding is expected to throw instead of substituting
            // a replacement character.
            Assert.Throws<DecoderFallbackException>(() => new byte[] { 0xFF, 0xFE }.UnprotectToSecureString(b => b));
            Assert.Throws<ArgumentNullException>(() => ((byte[])null).UnprotectToSecureString(b => b));
            Assert.Throws<ArgumentNullException>(() => ((SecureString)null).ToProtectedBytes(b => b));
        }

        /// <summary>
        /// Works on a copy so the input array stays untouched; reversing twice restores the
        /// original bytes, so the same function serves as both protect and unprotect.
        /// </summary>
        private static byte[] Reverse(byte[] bytes)
        {
            var copy = (byte[])bytes.Clone();
            Array.Reverse(copy);
            return copy;
        }
    }
}
