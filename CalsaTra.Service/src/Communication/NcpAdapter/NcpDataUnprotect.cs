/*
 * Decrypts bytes received over the app pipe: each call borrows a pooled client stream for the pipe
 * name, reads the process id at the other end, and has key storage run the cipher with that
 * process's shared key.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Service.Communication.AppMessagesHandling;
using BrareVan.Communication.Pipes;
using BrareVan.Communication.Pipes.Client;
using BrareVan.Communication.Pipes.Encryption;

namespace CalsaTra.Service.Communication.NcpAdapter
{
    public class NcpDataUnprotect : IDataUnprotect
    {
        private readonly IKeyStorage _keyStorage;
        private readonly IClientStreamPool _clientStreamPool;
        private readonly IMessageCipher _messageCipher;
        private readonly PipePublicName _pipePublicName;
        private readonly ILog _log;

        public NcpDataUnprotect(IKeyStorage keyStorage, IMessageCipher messageCipher, IClientStreamPool clientStreamPool,
            PipePublicName pipePublicName, ILog log)
        {
            _keyStorage = keyStorage;
            _clientStreamPool = clientStreamPool;
            _messageCipher = messageCipher;
            _pipePublicName = pipePublicName;
            _log = log;
        }

        /// <summary>
        /// Decrypts with the key shared with the app process that serves the app pipe.
        /// </summary>
        public byte[] Unprotect(byte[] protectedBytes)
        {
            using var stream = _clientStreamPool.TryEnter(_pipePublicName);
            // The key is picked by the connected process's id, and Decrypt runs inside
            // WithSharedKey's callback; the using above disposes the stream even if decryption
            // throws.
            return _keyStorage.WithSharedKey(stream.PipeConnected.Stream.ForeignProcessId.Value, key => _messageCipher.Decrypt(protectedBytes, key));
        }
    }
}
