/*
 * Reports a failed kill switch operation to clients by copying the domain KillSwitchFailedEvent
 * into its contract counterpart.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.KillSwitch;
using CalsaTra.Service.Communication.ServiceEvents;
using ServiceContracts = CalsaTra.ServiceContracts;



namespace CalsaTra.Service.Communication.KillSwitch
{
    public class KillSwitchFailedEventAdapter : ServiceMessageAdapterBase, IListen<CalsaTra.Domain.KillSwitch.KillSwitchFailedEvent>
    {
        public KillSwitchFailedEventAdapter(IMessagingClient clientCommunication) : base(clientCommunication)
        {
        }

        public Task Handle(KillSwitchFailedEvent e)
        {
            // All three fields are copied: the exception details, whether enabling was what
            // failed, and whether the kill switch file was not found.
            return Send(new ServiceContracts.KillSwitch.KillSwitchFailedEvent
            {
                ExceptionInfo = e.ExceptionInfo,
                FailedToEnable = e.FailedToEnable,
                IsKillSwitchFileNotFound = e.IsKillSwitchFileNotFound
            });
        }
    }
}
