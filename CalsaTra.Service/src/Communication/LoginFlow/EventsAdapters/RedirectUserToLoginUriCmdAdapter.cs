/*
 * Relays the domain request to open the login URI as the matching service-contract command,
 * copying Uri unchanged and passing it to the inherited Send.
 */
using System.Threading.Tasks;
using CalsaTra.Domain.User.Events;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.ServiceContracts.LoginFlow.ServiceMessages;
using IListen = CalsaTra.Common.Domain.Events.IListen<CalsaTra.Domain.User.Events.RedirectUserToLoginUriCmd>;

namespace CalsaTra.Service.Communication.LoginFlow.EventsAdapters
{
    public class RedirectUserToLoginUriCmdAdapter : ServiceMessageAdapterBase, IListen
    {
        public RedirectUserToLoginUriCmdAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }

        public Task Handle(CalsaTra.Domain.User.Events.RedirectUserToLoginUriCmd e)
        {
            // Type names are fully qualified because both imported namespaces define
            // RedirectUserToLoginUriCmd.
            return Send(new CalsaTra.ServiceContracts.LoginFlow.ServiceMessages.RedirectUserToLoginUriCmd
            {
                Uri = e.Uri
            });
        }
    }
}
