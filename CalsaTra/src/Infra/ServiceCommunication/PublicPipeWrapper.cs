using System;
using System.IO.Pipes;
using BrareVan.Communication.Pipes;

namespace CalsaTra.Infra.ServiceCommunication
{
    /// <summary>
    /// Tells whether a process serves the named pipe: the pipe is available when a connection to
    /// it is accepted.
    /// </summary>
    public class PublicPipeWrapper : IPublicPipe
    {
        private const int ConnectTimeoutMs = 500;
        private readonly PipePublicName _pipePublicName;

        public PublicPipeWrapper(PipePublicName pipePublicName)
        {
            _pipePublicName = pipePublicName;
        }

        public bool IsAvailable()
        {
            try
            {
                using var pipe = new NamedPipeClientStream(".", _pipePublicName.Name, PipeDirection.InOut);
                pipe.Connect(ConnectTimeoutMs);
                return true;
            }
            catch (Exception e) when (e is TimeoutException or System.IO.IOException or UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
