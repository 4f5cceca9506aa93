/*
 * Accepts an exchange token together with a caller-supplied action that takes an Exception, plus
 * optional cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Domain2.LoginFlow
{
    public interface IMfaTokenNotifier
    {
        Task SetExchangeToken(string exchangeToken, Action<Exception> logErrorAction, CancellationToken cancelToken = default);
    }
}
