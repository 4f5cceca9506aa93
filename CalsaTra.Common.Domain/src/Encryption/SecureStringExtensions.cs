/*
 * Moves secrets between SecureString and protected byte arrays, with the protect or unprotect step
 * supplied by the caller as a function. Each direction passes plaintext through temporary char and
 * byte buffers and zeroes them in finally blocks, including when encoding or the callback throws.
 * ToInsecureString relies on B2BSecureString's implicit string conversion.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace CalsaTra.Common.Domain.Encryption {
	public static class SecureStringExtensions {
		/// <summary>
		/// The plaintext of the secure string; null for a null instance or null ciphertext.
		/// </summary>
		public static string ToInsecureString(this B2BSecureString secret) {
			return secret;
		}

		/// <summary>
		/// Marshals the SecureString to unmanaged UTF-16, copies its Length chars into managed
		/// memory, encodes them as UTF-8, and hands an exact-size copy to protectFunc.
		/// </summary>
		public static byte[] ToProtectedBytes(this SecureString secret, Func<byte[], byte[]> protectFunc) {
			if (secret == null)
				throw new ArgumentNullException(nameof(secret));

			IntPtr marshalledPtr = IntPtr.Zero;
			char[] stringChars = null;
			byte[] stringBytes = null;
			byte[] rawBytes = null;

			try {
				marshalledPtr = Marshal.SecureStringToGlobalAllocUnicode(secret);
				int length = secret.Length;
				stringChars = new char[length];
				Marshal.Copy(marshalledPtr, stringChars, 0, length);

				stringBytes = new byte[Encoding.UTF8.GetByteCount(stringChars, 0, length)];
				int byteCount = Encoding.UTF8.GetBytes(stringChars, 0, length, stringBytes, 0);

				rawBytes = new byte[byteCount];
				Buffer.BlockCopy(stringBytes, 0, rawBytes, 0, byteCount);

				return protectFunc(rawBytes);
			}
			finally {
				if (rawBytes != null)
					Array.Clear(rawBytes, 0, rawBytes.Length);
				if (stringBytes != null)
					Array.Clear(stringBytes, 0, stringBytes.Length);
				if (stringChars != null)
					Array.Clear(stringChars, 0, stringChars.Length);
				// ZeroFreeGlobalAllocUnicode both wipes and releases the unmanaged copy made by
				// SecureStringToGlobalAllocUnicode.
				if (marshalledPtr != IntPtr.Zero) {
					Marshal.ZeroFreeGlobalAllocUnicode(marshalledPtr);
				}
			}
		}

		public static SecureString UnprotectToSecureString(this byte[] protectedBytes, Func<byte[], byte[]> unprotectFunc) {
			if (protectedBytes == null)
				throw new ArgumentNullException(nameof(protectedBytes));

			// Emits no byte-order mark and throws on invalid UTF-8 instead of substituting
			// replacement characters.
			var utf8Encoding = new UTF8Encoding(false, true);
			char[] characters = null;
			// This call sits outside the try, so if unprotectFunc throws there is no plaintext
			// buffer to wipe.
			byte[] unprotectedBytes = unprotectFunc(protectedBytes);

			try {
				characters = new char[utf8Encoding.GetCharCount(unprotectedBytes, 0, unprotectedBytes.Length)];
				int charCount = utf8Encoding.GetChars(unprotectedBytes, 0, unprotectedBytes.Length, characters, 0);

				// remove preamble chars that might have been added by Encoding.UTF8
				int startIndex = (charCount > 0 && characters[0] == '\uFEFF') ? 1 : 0;

				var output = new SecureString();

				// add the characters
				for (int i = startIndex; i < charCount; i++) {
					output.AppendChar(characters[i]);
				}

				return output;
			}
			finally {
				if (characters != null)
					Array.Clear(characters, 0, characters.Length);
				if (unprotectedBytes != null)
					Array.Clear(unprotectedBytes, 0, unprotectedBytes.Length);
			}
		}
	}
}
