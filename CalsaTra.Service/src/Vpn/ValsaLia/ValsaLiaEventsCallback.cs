/*
 * Pushes VPN state changes and errors to registered IValsaLiaEventsCallback clients through the
 * base class SafeCall, passing along the Windows username of the last initiator with each call.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Service.Communication;
using CalsaTra.ServiceContracts.Vpn.Models;
using CalsaTra.ServiceContracts.Vpn.ValsaLia;


namespace CalsaTra.Service.Vpn.ValsaLia;

public class ValsaLiaEventsCallback : EventsCallback<IValsaLiaEventsCallback>
{
    public ValsaLiaEventsCallback(ILog log) : base(log) { }


    public void CallOnStateChanged(VpnConnection arg, string lastInitiatorWindowsUsername)
    {
        SafeCall(c => c.OnStateChanged(arg, lastInitiatorWindowsUsername));
    }


    public void CallOnErrorOccurred(ValsaLiaError arg, string lastInitiatorWindowsUsername)
    {
        SafeCall(c => c.OnErrorOccurred(arg, lastInitiatorWindowsUsername));
    }
}
