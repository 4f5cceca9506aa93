/*
 * Sends OpenVPN state changes and errors, each paired with the last initiator's username, to every
 * registered client callback through the base class's SafeCall.
 */
using System.Linq.Expressions;
using DalnoTro.OpenVPNNetworkSdk;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Service.Communication;
using CalsaTra.ServiceContracts.Vpn.Models;
using CalsaTra.ServiceContracts.Vpn.OpenVpn;

namespace CalsaTra.Service.Vpn.OpenVpn
{
    public class OpenVpnEventsCallback : EventsCallback<IOpenVpnEventsCallback>
    {
        public OpenVpnEventsCallback( ILog log ) :
            base( log )
        { }

        /// <summary>
        /// Arguments must be passed straight through as captured variables. A computed argument
        /// such as arg.Server would make SafeCall throw ArgumentException.
        /// </summary>
        public void CallOnStateChanged( VpnConnection arg, string lastInitiatorWindowsUsername ) => 
            SafeCall( c => c.OnStateChanged( arg, lastInitiatorWindowsUsername ) );

        public void CallOnErrorOccurred( OpenVpnError arg, string lastInitiatorWindowsUsername ) => 
            SafeCall( c => c.OnErrorOccurred( arg, lastInitiatorWindowsUsername ) ); 
    }
}
