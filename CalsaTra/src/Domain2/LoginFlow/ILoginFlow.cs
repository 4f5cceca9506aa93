/*
 * Login operations for an organization: login with a password, with an MFA code or through a
 * third-party provider, plus sending an MFA SMS and logging out. Every call is asynchronous, and
 * the three login calls accept cancellation.
 */
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain2.MfaShared;

namespace CalsaTra.Domain2.LoginFlow
{
    public interface ILoginFlow
    {
        Task Login(string organizationId, string userName, SecureString password, CancellationToken cancelToken = default);

        Task LoginMfa(string organizationId, string verificationCode, MfaType mfaType, CancellationToken cancelToken = default);

        Task LoginWith3rdParty(string organizationId, AuthenticationProvider authenticationProvider, CancellationToken cancelToken = default);

        Task SendMfaSms();

        Task Logout();
    }
}
