/*
 * A remote error type with a single constructor that passes all arguments unchanged to
 * RemoteErrorException. It has no inner-exception form.
 */
using System;
using System.Collections.Generic;

namespace CalsaTra.Domain.Exceptions.RemoteError
{
    public class InvalidMultiFactorTokenException : RemoteErrorException
    {
        public InvalidMultiFactorTokenException(string message, int? responseCode, int? errorCode, string errorMessage,
            Dictionary<string, string> additionalInfo, Action<string, Exception> logAction)
            : base(message, responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }
    }
}
