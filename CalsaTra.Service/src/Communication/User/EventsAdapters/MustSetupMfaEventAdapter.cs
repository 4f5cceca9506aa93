/*
 * Turns the domain MustSetupMfaCmd into the contract message of the same name and sends it. The
 * contract message is built with no data, so nothing is copied from the domain command.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Mfa;
using CalsaTra.Service.Communication.ServiceEvents;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.User.EventsAdapters
{
    public class MustSetupMfaEventAdapter : ServiceMessageAdapterBase, IListen<MustSetupMfaCmd>
    {
        public MustSetupMfaEventAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }

        public Task Handle(MustSetupMfaCmd e)
        {
            return Send(new ServiceContracts.User.ServiceMessages.MustSetupMfaCmd());
        }
    }
}
