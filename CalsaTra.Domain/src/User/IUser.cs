/*
 * Declares the user's session operations: password, second-factor and third-party sign-in to an
 * organisation, restoring a session from storage, logging out, and managing second-factor methods.
 * Most network calls take an optional cancellation token.
 */
using System.Collections.Generic;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.User
{
    /// <summary>
    /// Signs the user in and out, and manages the user's second-factor methods.
    /// </summary>
    public interface IUser
    {
        Task Login(string organizationId, string userName, SecureString password, CancellationToken cancelToken = default);
        Task LoginMfa(string organizationId, string verificationCode, MfaType mfaType, CancellationToken cancelToken = default);
        Task LoginWith3rdParty(string organizationId, AuthenticationProvider authenticationProvider, CancellationToken cancelToken = default);
        Task TryLoginFromStorage();
        /// <summary>
        /// A logout counts as local unless the caller passes true.
        /// </summary>
        Task Logout(bool isRemoteInitiated = false);
        void RefreshRemoteSettings();
        Task DisableMfaMethod(MfaType mfaType, string verificationCode, VerificationType verificationType, CancellationToken cancellationToken = default);
        Task<List<string>> VerifySms(string verificationCode, CancellationToken cancellationToken = default);
        Task<List<string>> VerifyTotp(string totpSecret, string verificationCode, CancellationToken cancellationToken = default);
    }
}
