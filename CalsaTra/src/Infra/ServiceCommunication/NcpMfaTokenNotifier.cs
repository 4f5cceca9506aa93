using System;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.ServiceContracts.LoginFlow.AppMessages;

namespace CalsaTra.Infra.ServiceCommunication
{
    /// <summary>
    /// Hands the exchange token from a sign-in link to the service; a failure goes to the caller's
    /// log action instead of being thrown.
    /// </summary>
    public class NcpMfaTokenNotifier : IMfaTokenNotifier
    {
        private readonly IMessagingClient _messagingClient;

        public NcpMfaTokenNotifier(IMessagingClient messagingClient)
        {
            _messagingClient = messagingClient;
        }

        public async Task SetExchangeToken(string exchangeToken, Action<Exception> logErrorAction, CancellationToken cancelToken = default)
        {
            try
            {
                await Task.Run(() => _messagingClient.Command(new SetExchangeTokenCmd { ExchangeToken = exchangeToken }, cancelToken));
            }
            catch (Exception e)
            {
                logErrorAction(e);
            }
        }
    }
}
