/*
 * Records the MFA setup token carried by a MustSetupMfaException thrown further down the pipeline
 * and clears the stored token once a call completes with a response. Any returned response clears
 * it, whatever its status code. Other exceptions leave the stored token untouched, and the caught
 * exception is rethrown with its original stack.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Exceptions.RemoteError;

namespace CalsaTra.Infrastructure.Api.Handlers
{
    public class MfaSaveSetupTokenHandler : DelegatingHandler
    {
        private readonly MfaSetupTokenStorage _mfaSetupTokenStorage;

        public MfaSaveSetupTokenHandler(MfaSetupTokenStorage mfaSetupTokenStorage)
        {
            _mfaSetupTokenStorage = mfaSetupTokenStorage;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            try
            {
                var response = await base.SendAsync(request, cancellationToken);
                _mfaSetupTokenStorage.MfaSetupToken = null;
                return response;
            }
            catch (MustSetupMfaException ex)
            {
                _mfaSetupTokenStorage.MfaSetupToken = ex.MfaSetupToken;
                throw;
            }
        }
    }
}
