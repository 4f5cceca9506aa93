// Replacement for the maker's named-pipe library: only the members this repository calls.
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace BrareVan.Communication.Pipes.Encryption
{
    public interface IKeyStorage
    {
        /// <summary>
        /// Runs use with the key shared with the given process; null when no pipe handshake with
        /// that process took place.
        /// </summary>
        byte[] WithSharedKey(int foreignProcessId, Func<byte[], byte[]> use);
    }

    public interface IMessageCipher
    {
        byte[] Encrypt(byte[] plain, byte[] key);

        byte[] Decrypt(byte[] encrypted, byte[] key);
    }

    /// <summary>
    /// Holds this process's P-256 key pair and, per foreign process id, the key agreed with it in
    /// the pipe handshake: SHA-256 of the ECDH secret, the same 256-bit key in both processes.
    /// </summary>
    public sealed class KeyStorage : IKeyStorage
    {
        private readonly ECDiffieHellman _own = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
        private readonly ConcurrentDictionary<int, byte[]> _sharedKeys = new();

        public KeyStorage()
        {
            PublicKey = _own.ExportSubjectPublicKeyInfo();
        }

        internal byte[] PublicKey { get; }

        internal void Agree(int foreignProcessId, byte[] foreignPublicKey)
        {
            using var foreign = ECDiffieHellman.Create();
            foreign.ImportSubjectPublicKeyInfo(foreignPublicKey, out _);
            lock (_own)
            {
                _sharedKeys[foreignProcessId] = _own.DeriveKeyFromHash(foreign.PublicKey, HashAlgorithmName.SHA256);
            }
        }

        public byte[] WithSharedKey(int foreignProcessId, Func<byte[], byte[]> use) =>
            _sharedKeys.TryGetValue(foreignProcessId, out var key) ? use(key) : null;
    }

    /// <summary>
    /// AES-GCM: nonce (12 bytes), tag (16 bytes), cipher text. Decrypt throws a
    /// CryptographicException when data and key do not match.
    /// </summary>
    public sealed class MessageCipher : IMessageCipher
    {
        private const int NonceSize = 12, TagSize = 16;

        public byte[] Encrypt(byte[] plain, byte[] key)
        {
            var result = new byte[NonceSize + TagSize + plain.Length];
            RandomNumberGenerator.Fill(result.AsSpan(0, NonceSize));
            using var aes = new AesGcm(key, TagSize);
            aes.Encrypt(result.AsSpan(0, NonceSize), plain, result.AsSpan(NonceSize + TagSize), result.AsSpan(NonceSize, TagSize));
            return result;
        }

        public byte[] Decrypt(byte[] encrypted, byte[] key)
        {
            var plain = new byte[encrypted.Length - NonceSize - TagSize];
            using var aes = new AesGcm(key, TagSize);
            aes.Decrypt(encrypted.AsSpan(0, NonceSize), encrypted.AsSpan(NonceSize + TagSize), encrypted.AsSpan(NonceSize, TagSize), plain);
            return plain;
        }
    }
}
