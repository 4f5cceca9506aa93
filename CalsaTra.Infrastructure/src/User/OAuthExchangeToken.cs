/*
 * Passes an exchange token from a Set call to the caller waiting in Receive, through a single
 * pending TaskCompletionSource that each Receive call replaces.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.User;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Infrastructure.User
{
    public class OAuthExchangeToken : IOAuthExchangeTokenReceiver, IOAuthExchangeTokenSetter
    {
        private readonly ILog _log;
        private TaskCompletionSource<string>? _waitingForExchangeToken;

        public OAuthExchangeToken(ILog log)
        {
            _log = log;
        }

        public Task<string> Receive(CancellationToken cancellationToken)
        {
            _log.Info("Waiting for exchange token.");
            // A newer Receive cancels the previous pending wait, so only the latest waiter gets
            // the token.
            _waitingForExchangeToken?.TrySetCanceled();
            var waiter = new TaskCompletionSource<string>();
            _waitingForExchangeToken = waiter;
            // The callback cancels only the task created by this call.
            cancellationToken.Register(() => waiter.TrySetCanceled());

            return _waitingForExchangeToken.Task;
        }

        public void Set(string exchangeToken)
        {
            _log.Info("Exchange token received.");
            // Without a waiter this does nothing, and a token arriving after the wait has ended is
            // ignored.
            _waitingForExchangeToken?.TrySetResult(exchangeToken);
        }
    }
}
