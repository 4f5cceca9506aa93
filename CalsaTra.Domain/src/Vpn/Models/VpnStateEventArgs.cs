/*
 * Immutable VPN state notification holding the state, a name for the underlying state and the
 * optional connection attempt it refers to.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain.Vpn.Models
{
    public class VpnStateEventArgs
    {
        public VpnStateEventArgs(VpnState connectionState, Option<ConnectionAttemptInfo> connectionAttemptInfo, string internalStateName = null)
        {
            ConnectionState = connectionState;
            // Without an explicit name, the state's own text is used, so Connected with no name
            // gets the name "Connected".
            InternalStateName = internalStateName ?? connectionState.ToString();
            Server = connectionAttemptInfo;
        }

        public VpnState ConnectionState { get; }
        public string InternalStateName { get; }
        public Option<ConnectionAttemptInfo> Server { get; }

        /// <summary>
        /// Value equality over all three properties, so separately built notifications with
        /// identical contents compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is VpnStateEventArgs state
                && state.ConnectionState == ConnectionState
                && state.InternalStateName == InternalStateName
                && state.Server.Equals(Server);
        }

        public override int GetHashCode()
        {
            return ConnectionState.GetHashCode() ^ InternalStateName.GetHashCode() ^ Server.GetHashCode();
        }

        /// <summary>
        /// Builds a synthetic notification whose name is prefixed, for example
        /// EmulateState(VpnState.Connected) gets the name "Emulated Connected".
        /// </summary>
        public static VpnStateEventArgs EmulateState(VpnState state, ConnectionAttemptInfo connectionAttempt = null)
        {
            return new VpnStateEventArgs(state, connectionAttempt, $"Emulated {state}");
        }
    }
}
