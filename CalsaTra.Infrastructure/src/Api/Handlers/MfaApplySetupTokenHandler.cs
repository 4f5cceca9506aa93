using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Infrastructure.Api.Handlers
{
    /// <summary>
    /// While an MFA setup token is stored, the second-factor setup requests carry it as their
    /// bearer token; signed-in tokens, added further in, take precedence.
    /// </summary>
    public class MfaApplySetupTokenHandler : DelegatingHandler
    {
        private readonly MfaSetupTokenStorage _mfaSetupTokenStorage;

        public MfaApplySetupTokenHandler(MfaSetupTokenStorage mfaSetupTokenStorage)
        {
            _mfaSetupTokenStorage = mfaSetupTokenStorage;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var mfaSetupToken = _mfaSetupTokenStorage.MfaSetupToken;
            if (mfaSetupToken != null && request.RequestUri.AbsolutePath.Contains("/users/current/2fa"))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", mfaSetupToken);
            }
            return base.SendAsync(request, cancellationToken);
        }
    }
}
