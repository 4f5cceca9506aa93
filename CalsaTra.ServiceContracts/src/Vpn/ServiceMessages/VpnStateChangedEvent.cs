using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Vpn.ServiceMessages
{
    /// <summary>
    /// Tells the app the VPN connection state has changed, with the connection details.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class VpnStateChangedEvent : IServiceMessage
    {
        public enum State { Disconnected, Connecting, Connected }

        public State ConnectionState { get; set; }
        /// <summary>
        /// Null when there is no connection.
        /// </summary>
        public ConnectionInfo ConnectionInfo { get; set; }
    }
}
