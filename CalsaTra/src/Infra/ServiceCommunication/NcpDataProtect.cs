/*
 * Encrypts data with a key shared with the process at the other end of a named pipe, which is
 * identified by its process id. GetForeignProcessId reads that id once from a pooled client stream
 * and caches it in _foreignProcessId. Protect then asks the key storage for the shared key of that
 * id and encrypts with the message cipher. The caller's input array is zeroed whether encryption
 * succeeds or throws.
 */
using System;
using CalsaTra.Domain2.DataProtect;
using BrareVan.Communication.Pipes;
using BrareVan.Communication.Pipes.Client;
using BrareVan.Communication.Pipes.Encryption;

namespace CalsaTra.Infra.ServiceCommunication
{
    public class NcpDataProtect : IDataProtect
    {
        private readonly IKeyStorage _keyStorage;
        private readonly IClientStreamPool _clientStreamPool;
        private readonly IMessageCipher _messageCipher;
        private readonly PipePublicName _pipePublicName;
        /// <summary>
        /// Only assigned in GetForeignProcessId; once it holds a value, every later call reuses it
        /// without touching the pipe.
        /// </summary>
        private int? _foreignProcessId;

        public NcpDataProtect(IKeyStorage keyStorage, IMessageCipher messageCipher, IClientStreamPool clientStreamPool, PipePublicName pipePublicName)
        {
            _keyStorage = keyStorage;
            _clientStreamPool = clientStreamPool;
            _messageCipher = messageCipher;
            _pipePublicName = pipePublicName;
        }

        public byte[] Protect(byte[] data)
        {
            if (data is null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            
            try
            {
                // The key storage receives the process id and a callback, and returns the
                // callback's ciphertext; a null result is reported as
                // FailedToProtectDataException.
                var protectedSecret = _keyStorage.WithSharedKey(GetForeignProcessId(), key => _messageCipher.Encrypt(data, key));
                if (protectedSecret is null)
                {
                    throw new FailedToProtectDataException("Could not encrypt data with shared key.");
                }

                return protectedSecret;
            }
            finally
            {
                if (data is not null)
                {
                    // Clears the caller's own array in place, so the plaintext is gone after the
                    // call and the caller must not reuse data.
                    Array.Clear(data, 0, data.Length);
                }
            }
        }

        private int GetForeignProcessId()
        {
            if (_foreignProcessId.HasValue)
            {
                return _foreignProcessId.Value;
            }

            // The pooled stream is only needed to read the id, and the using declaration releases
            // it when the method returns.
            using var stream = _clientStreamPool.TryEnter(_pipePublicName);
            if (stream is null)
            {
                throw new FailedToProtectDataException($"Could not encrypt data with shared key. Stream is null");
            }
            
            // If the id comes back null, the field stays null, so the next Protect call repeats
            // the pipe lookup.
            _foreignProcessId = stream.PipeConnected.Stream.ForeignProcessId;
            if (!_foreignProcessId.HasValue)
            {
                throw new FailedToProtectDataException("Could not encrypt data with shared key. ForeignProcessId is null");
            }
            
            return _foreignProcessId.Value;
        }
    }
}
