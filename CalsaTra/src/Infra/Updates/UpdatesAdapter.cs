/*
 * Implements the update adapter by sending parameterless StartUpdateCmd and CheckForUpdateCmd
 * commands through the messaging client. Callers get the client's Task back unchanged, and no
 * reply data is returned.
 */
using System.Threading.Tasks;
using static CalsaTra.Domain2.Updates.Updates;
using CalsaTra.Infra.ServiceCommunication;
using CalsaTra.ServiceContracts.Update.AppMessages;

namespace CalsaTra.Infra.Updates
{
    public class UpdatesAdapter : IUpdateAdapter
    {
        private readonly IMessagingClient _messagingClient;

        public UpdatesAdapter(IMessagingClient messagingClient)
        {
            _messagingClient = messagingClient;
        }

        public Task StartUpdate()
        {
            return _messagingClient.Command(new StartUpdateCmd());
        }

        public Task CheckForUpdate()
        {
            return _messagingClient.Command(new CheckForUpdateCmd());
        }
    }
}
