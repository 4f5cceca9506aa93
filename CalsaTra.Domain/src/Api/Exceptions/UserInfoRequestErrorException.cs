/*
 * Thrown when fetching the user's profile fails; it wraps the underlying error as the inner
 * exception.
 */
using System;
using System.Collections.Generic;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Api.Exceptions
{
    /// <summary>
    /// The user's profile could not be fetched.
    /// </summary>
    public class UserInfoRequestErrorException : DomainException
    {
        /// <summary>
        /// Uses the default message and hands everything else to the other constructor.
        /// </summary>
        public UserInfoRequestErrorException(Exception innerException, IEnumerable<string> errors = null)
            : this("Request for user info failed", innerException, errors)
        {
        }

        /// <summary>
        /// Passes the message and inner exception to DomainException, along with a callback that
        /// does nothing.
        /// </summary>
        public UserInfoRequestErrorException(string message, Exception innerException, IEnumerable<string> errors = null)
            : base(message, innerException, (_, _) => { })
        {
        }
    }
}
