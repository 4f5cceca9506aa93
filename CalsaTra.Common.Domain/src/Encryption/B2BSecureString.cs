/*
 * Keeps a string only as DPAPI-protected bytes (ProtectedData, current-user scope). Implicit
 * operators convert it from and to plain strings, and ToString, ToUnprotectedBytes and Equals
 * decrypt on demand. Every protect and unprotect call goes through ProtectDataFuncInternal, which
 * wraps DPAPI failures in EncryptionException.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Common.Domain.Encryption {
	public class B2BSecureString {
		private static readonly byte[] Entropy = { 0, 0, 0, 0 };

		private byte[] _encryptedValue;
		public byte[] EncryptedValue {
			get {
				return _encryptedValue;
			}
			// Non-null bytes are trial-decrypted first, so bytes this user cannot unprotect throw
			// EncryptionException and are never stored.
			set {
				if (value != null) {
					var testValue = ProtectDataFuncInternal(value, ProtectedData.Unprotect);
				}

				_encryptedValue = value;
			}
		}

		public override string ToString() {
			if (_encryptedValue == null)
				return string.Empty;
			var resultString = ProtectDataFuncInternal(_encryptedValue, ProtectedData.Unprotect);

			return Encoding.UTF8.GetString(resultString);
		}

		public byte[] ToUnprotectedBytes() {
			if (_encryptedValue == null)
				return Array.Empty<byte>();

			return ProtectDataFuncInternal(_encryptedValue, ProtectedData.Unprotect);
		}

		/// <summary>
		/// A null instance or null ciphertext converts to null, whereas ToString returns an empty
		/// string for null ciphertext.
		/// </summary>
		public static implicit operator string(B2BSecureString securedString) {
			if (securedString?.EncryptedValue != null)
				return securedString.ToString();

			return null;
		}

		public static implicit operator B2BSecureString(string simpleStringValue) {
			if (simpleStringValue != null) {
				byte[] bytes = Encoding.UTF8.GetBytes(simpleStringValue);
				// Sets the field directly, skipping the setter's trial decryption of bytes that
				// were just produced here.
				var result = new B2BSecureString {
					_encryptedValue = ProtectDataFuncInternal(bytes, ProtectedData.Protect)
				};

				return result;
			}

			return null;
		}

		public static bool operator ==(B2BSecureString ss1, B2BSecureString ss2) {
			return Equals(ss1, ss2);
		}

		public static bool operator !=(B2BSecureString ss1, B2BSecureString ss2) {
			return !(ss1 == ss2);
		}

		public override bool Equals(object obj) {
			if (!(obj is B2BSecureString secureString))
				return false;

			// Two null ciphertexts compare equal; exactly one null compares unequal.
			if (_encryptedValue == null || secureString.EncryptedValue == null) {
				return _encryptedValue == secureString.EncryptedValue;
			}

			// Plaintexts are compared because protecting the same text twice is not guaranteed to
			// give the same bytes.
			var localBytes = ProtectDataFuncInternal(_encryptedValue, ProtectedData.Unprotect);
			var remoteBytes = ProtectDataFuncInternal(secureString.EncryptedValue, ProtectedData.Unprotect);
			bool areEqual = remoteBytes.SequenceEqual(localBytes);
			// The decrypted copies are zeroed so the plaintext does not remain in these arrays
			// after the comparison.
			Array.Clear(localBytes, 0, localBytes.Length);
			Array.Clear(remoteBytes, 0, remoteBytes.Length);

			return areEqual;
		}
		
		private static byte[] ProtectDataFuncInternal(
			byte[] data,
			Func<byte[], byte[], DataProtectionScope, byte[]> func) {
			// Off Windows no DPAPI call is made and the result is a copy of the input, so protect
			// and unprotect both return the bytes unchanged.
			if (!OperatingSystem.IsWindows())
				return (byte[])data.Clone();

			try {
				return func(data, Entropy, DataProtectionScope.CurrentUser);
			}
			catch (Exception ex)
				when (ex is ArgumentNullException
				      || ex is CryptographicException
				      || ex is NotSupportedException) {
				throw new EncryptionException($"CalsaTra can’t encrypt or decrypt data ({ex.Message})", ex, (_, _) => { });
			}
		}
	}
}
