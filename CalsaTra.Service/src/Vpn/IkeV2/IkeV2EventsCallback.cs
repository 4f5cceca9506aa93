/*
 * Forwards VPN state changes and errors to clients registered through the EventsCallback base.
 * Each call to IIkeV2EventsCallback is wrapped in the base's SafeCall and carries the Windows
 * username of whoever last issued a request.
 */
using System.Linq.Expressions;
using DalnoTro.Utils;
using Melranex.Common.Observable;
using CalsaTra.Common.Domain.Log;
using CalsaTra.ServiceContracts.Vpn.IkeV2;
using CalsaTra.ServiceContracts.Vpn.Models;

namespace CalsaTra.Service.Vpn.IkeV2
{
    public class IkeV2EventsCallback : EventsCallback<IIkeV2EventsCallback>
    {
        public IkeV2EventsCallback(ILog log) : base(log)
        {
        }

        public void CallOnStateChanged(VpnConnection arg, string lastInitiatorWindowsUsername)
        {
            SafeCall(c =>
                c.OnStateChanged(arg, lastInitiatorWindowsUsername)
            );
        }

        public void CallOnErrorOccurred(IkeV2Error arg, string lastInitiatorWindowsUsername)
        {
            SafeCall(c =>
                c.OnErrorOccurred(arg, lastInitiatorWindowsUsername)
            );
        }
    }
}
