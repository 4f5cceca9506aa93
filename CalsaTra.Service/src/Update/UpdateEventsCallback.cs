/*
 * Pushes update notifications to registered IUpdateEventsCallback clients, one call when an update
 * is ready and one when installation starts, each wrapped in the base class SafeCall.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Service.Communication;
using CalsaTra.ServiceContracts.Update;
using CalsaTra.ServiceContracts.Update.Models;


namespace CalsaTra.Service.Update;

public class UpdateEventsCallback : EventsCallback<IUpdateEventsCallback>
{
    public UpdateEventsCallback(ILog log) : base(log) { }

    public void CallOnUpdateReady(UpdateInfo updateInfo)
    {
        SafeCall(c => c.OnUpdateReady(updateInfo));
    }

    public void CallOnUpdateStarted()
    {
        SafeCall(c => c.OnUpdateStarted());
    }
}
