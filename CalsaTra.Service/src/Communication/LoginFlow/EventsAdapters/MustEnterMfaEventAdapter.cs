/*
 * Forwards the domain MFA prompt to the app as the service-contract MustEnterMfaCmd. Each
 * supported MFA entry is converted through MapHelper.Map into an array that keeps the source
 * order.
 */
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Domain.Mfa;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.ServiceContracts.LoginFlow.ServiceMessages;
using IListen = CalsaTra.Common.Domain.Events.IListen<CalsaTra.Domain.Mfa.MustEnterMfaCmd>;

namespace CalsaTra.Service.Communication.LoginFlow.EventsAdapters
{
    public class MustEnterMfaEventAdapter : ServiceMessageAdapterBase, IListen
    {
        public MustEnterMfaEventAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }

        /// <summary>
        /// SupportedMfaList must not be null, because Select throws on a null source.
        /// </summary>
        public Task Handle(CalsaTra.Domain.Mfa.MustEnterMfaCmd e) => Send(new CalsaTra.ServiceContracts.LoginFlow.ServiceMessages.MustEnterMfaCmd
        {
            SupportedMfaList = e.SupportedMfaList.Select(i => MapHelper.Map(i)).ToArray()
        });
    }
}
