/*
 * Loads the signed-in user's profile through the SDK users manager's GetMe call and copies it into
 * a domain UserInfo. Every failure is logged and rethrown as a domain exception. Callers see
 * UserUnauthorizedException for a 401 response and UserInfoRequestErrorException for any other
 * error, including cancellation.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Exceptions.Base;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers.Users;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Exceptions;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api
{
    public class UserInfoApi : UsersManager<TokensWith2Fa>, IUserInfoApi
    {
        private readonly ILog _log;

        public UserInfoApi(Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory,
            ILog log)
            : base(configuration, tokensStorageExtension, tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
            _log = log;
        }

        public async Task<UserInfo> GetCurrentUser(CancellationToken cancellationToken = default)
        {
            try
            {
                // This check sits inside the try, so a token that is already cancelled is caught
                // below and surfaces as UserInfoRequestErrorException, not as
                // OperationCanceledException.
                cancellationToken.ThrowIfCancellationRequested();
                var response = await GetMe(cancellationToken);

                // The info argument is always null here; only fields from the GetMe response are
                // copied.
                return new UserInfo(
                    userId: response.Id,
                    email: response.Email,
                    displayEmail: response.DisplayEmail,
                    maskedEmail: response.MaskedDisplayEmail,
                    fullName: response.DisplayName,
                    avatarLarge: response.AvatarLarge,
                    avatarSmall: response.AvatarSmall,
                    info: null);
            }
            catch (ApiRequestException e) when (e.StatusCode == HttpStatusCode.Unauthorized)
            {
                // The filtered clause must stay ahead of the unfiltered ApiRequestException
                // clause, or 401 responses would be reported as general request errors. An
                // exception thrown from inside a catch block is not caught by the clauses after
                // it, so the new UserUnauthorizedException leaves the method unchanged.
                _log.Warn("Unauthorized request for user info, users have been logged out", e);
                throw new UserUnauthorizedException(innerException: e);
            }
            catch (ApiRequestException e)
            {
                _log.Error("Request for user info failed", e);
                // The SDK exception's ErrorMessages are passed on as the domain exception's
                // errors.
                throw new UserInfoRequestErrorException(innerException: e, errors: e.ErrorMessages);
            }
            catch (OperationCanceledException e)
            {
                _log.Error("Request for user info canceled", e);
                throw new UserInfoRequestErrorException("Request for user info canceled", innerException: e);
            }
            catch (Exception e)
            {
                // Anything else, such as a failure while building UserInfo, is wrapped without a
                // message of its own.
                _log.Error("Request for user info failed", e);
                throw new UserInfoRequestErrorException(innerException: e);
            }
        }
    }
}
