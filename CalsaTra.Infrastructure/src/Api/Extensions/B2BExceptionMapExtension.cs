/*
 * Map first gathers the pieces every exception gets: a short message from the request path and
 * status, the joined error messages, the extra fields and a warning logger. A switch then picks
 * the exception type, and the first arm that matches wins. Refresh-token failures come first, then
 * the second-factor fields, then the API error codes, and last the HTTP status. The order matters:
 * a 401 whose code is 1007 becomes InvalidMultiFactorTokenException, not UnauthorizedException,
 * because the code arms are checked before the status arm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DalnoTro.ClientApiSdk.Exceptions;
using DalnoTro.ClientApiSdk.Exceptions.Base;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Exceptions.RemoteError;

namespace CalsaTra.Infrastructure.Api.Extensions
{
    /// <summary>
    /// Turns an error response into the exception the domain catches. The error body is
    /// {"code": int, "message": string, ...}: a "2fa_token" or "2fa_setup_token" field asks for the
    /// second factor or its setup; the API error codes below name the specific refusals; otherwise
    /// 401 is unauthorized and 5xx an internal server error.
    /// </summary>
    public class B2BExceptionMapExtension : ExceptionMapExtension
    {
        /// <summary>
        /// Each array lists the API error codes for one exception type, so adding a code to an
        /// array sends it to that type.
        /// </summary>
        private static readonly int[] DeviceLimitReachedCodes = { 1170 };
        private static readonly int[] ConnectionDataNotFoundCodes = { 301005 };
        private static readonly int[] InvalidMultiFactorTokenCodes = { 1007, 1008, 1039 };
        private static readonly int[] InvalidMultiFactorSetupTokenCodes = { 301022 };
        private static readonly int[] InvalidVerificationCodeCodes = { 301012, 301023, 301046 };
        private static readonly int[] InvalidPhoneNumberCodes = { 1044, 301016 };

        /// <summary>
        /// Only used by the logger lambda that Map passes to the exceptions.
        /// </summary>
        private readonly ILog _log;

        public B2BExceptionMapExtension(ILog log)
        {
            _log = log;
        }

        public override Exception Map(ApiRequestException e)
        {
            // A 404 from /v1/users/services gives "/v1/users/services returned 404"; a null
            // RequestUri leaves the path part empty.
            var message = $"{e.RequestUri?.AbsolutePath} returned {(int)e.StatusCode}";
            int? status = (int)e.StatusCode;
            // A null list gives an empty string; two messages "a" and "b" give "a; b".
            var errorMessage = string.Join("; ", e.ErrorMessages ?? Array.Empty<string>());
            // An empty dictionary stands in for null, so the TryGetValue arms need no null check
            // and every exception gets a dictionary.
            var info = e.AdditionalInfo ?? new Dictionary<string, string>();
            // Each exception built below receives this delegate, which logs through _log as a
            // warning.
            Action<string, Exception> log = (m, ex) => _log.Warn(m, ex);

            // A missing code becomes 0, which no code array holds, so such errors fall through to
            // the status arms; the exceptions still receive the original nullable e.ErrorCode.
            var code = e.ErrorCode ?? 0;
            // A 503 with no code and no second-factor field skips every earlier arm and matches
            // status >= 500, giving InternalServerRemoteException.
            return e switch
            {
                InvalidRefreshTokenException => new InvalidRenewTokenException(message, status, e.ErrorCode, errorMessage, info, log),
                _ when info.TryGetValue("2fa_token", out var mfaToken) => new MustEnterMfaException(message, mfaToken, status, e.ErrorCode, errorMessage, info, log),
                _ when info.TryGetValue("2fa_setup_token", out var setupToken) => new MustSetupMfaException(message, setupToken, status, e.ErrorCode, errorMessage, info, log),
                _ when DeviceLimitReachedCodes.Contains(code) => new DeviceLimitReachedException(message, status, e.ErrorCode, errorMessage, info, log),
                _ when ConnectionDataNotFoundCodes.Contains(code) => new ConnectionDataNotFoundException(message, status, e.ErrorCode, errorMessage, info, log),
                _ when InvalidMultiFactorTokenCodes.Contains(code) => new InvalidMultiFactorTokenException(message, status, e.ErrorCode, errorMessage, info, log),
                _ when InvalidMultiFactorSetupTokenCodes.Contains(code) => new InvalidMultiFactorSetupTokenException(message, status, e.ErrorCode, errorMessage, info, log),
                _ when InvalidVerificationCodeCodes.Contains(code) => new InvalidVerificationCodeException(message, status, e.ErrorCode, errorMessage, info, log),
                _ when InvalidPhoneNumberCodes.Contains(code) => new InvalidPhoneNumberException(message, status, e.ErrorCode, errorMessage, info, log),
                _ when e.StatusCode == HttpStatusCode.Unauthorized => new UnauthorizedException(message, status, e.ErrorCode, errorMessage, info, log),
                _ when status >= 500 => new InternalServerRemoteException(message, status, e.ErrorCode, errorMessage, info, log),
                _ => new DefaultRemoteException(message, status, e.ErrorCode, errorMessage, info, log)
            };
        }
    }
}
