/*
 * Builds a VpnConnection for a state the service reports itself. Connecting becomes
 * InternalStateName "Emulated Connecting", and Server is the attempt passed in, or null.
 */
using CalsaTra.ServiceContracts.Vpn.Models;

namespace CalsaTra.Service.Domain.Vpn
{
    public static class VpnHelper
    {
        public static VpnConnection EmulateState(VpnConnection.State state, ConnectionAttemptInfo connectionAttempt = null) =>
            new VpnConnection
            {
                ConnectionState = state,
                InternalStateName = $"Emulated {state}",
                Server = connectionAttempt
            };
    }
}
