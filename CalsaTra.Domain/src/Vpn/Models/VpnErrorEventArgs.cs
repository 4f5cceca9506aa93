/*
 * Immutable event arguments for a VPN error: the error kind, an optional numeric code, a message
 * and an optional connection attempt, which is exposed as Server.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain.Vpn.Models
{
    public class VpnErrorEventArgs
    {
        public VpnErrorEventArgs(VpnError vpnError, int? errorCode, string errorMsg, Option<ConnectionAttemptInfo> connectionAttemptInfo)
        {
            VpnError = vpnError;
            ErrorCode = errorCode;
            ErrorMsg = errorMsg;
            Server = connectionAttemptInfo;
        }

        public VpnError VpnError { get; }
        public int? ErrorCode { get; }
        public string ErrorMsg { get; }
        public Option<ConnectionAttemptInfo> Server { get; }
    }
}
