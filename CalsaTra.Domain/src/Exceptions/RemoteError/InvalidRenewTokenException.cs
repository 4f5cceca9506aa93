/*
 * A remote error type whose two constructors pass every argument unchanged to
 * RemoteErrorException, the second also passing an inner exception. It adds no members, so catch
 * clauses tell it apart only by type.
 */
using System;
using System.Collections.Generic;

namespace CalsaTra.Domain.Exceptions.RemoteError
{
    public class InvalidRenewTokenException : RemoteErrorException
    {
        public InvalidRenewTokenException(string message, int? responseCode, int? errorCode, string errorMessage,
            Dictionary<string, string> additionalInfo, Action<string, Exception> logAction)
            : base(message, responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }


        public InvalidRenewTokenException(string message, Exception ex, int? responseCode, int? errorCode, string errorMessage,
            Dictionary<string, string> additionalInfo, Action<string, Exception> logAction)
            : base(message, ex, responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }
    }
}
