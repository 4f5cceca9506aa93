/*
 * Relays a domain MFA configuration change to the app, converting each configuration item with
 * MapHelper and keeping IsFetchedOnline as it is. If any item's method can't be mapped, ToArray
 * throws and Send is never reached.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Mfa;
using CalsaTra.Service.Communication.ServiceEvents;
using System.Linq;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.User.EventsAdapters
{
    public class MfaConfigurationChangedEventAdapter : ServiceMessageAdapterBase, IListen<MfaConfigurationChangedEvent>
    {
        public MfaConfigurationChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }

        public Task Handle(MfaConfigurationChangedEvent e)
        {
            return Send(new ServiceContracts.User.ServiceMessages.MfaConfigurationChangedEvent()
            {
                MfaConfigurationItems = e.MfaConfigurationItems.Select(ci => MapHelper.Map(ci)).ToArray(),
                IsFetchedOnline = e.IsFetchedOnline
            });
        }
    }
}
