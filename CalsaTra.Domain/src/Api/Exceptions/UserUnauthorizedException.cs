using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Api.Exceptions
{
    /// <summary>
    /// The server no longer accepts the user's session.
    /// </summary>
    public class UserUnauthorizedException : DomainException
    {
        public UserUnauthorizedException(Exception innerException)
            : base("The user is not authorized", innerException, (_, _) => { })
        {
        }
    }
}
