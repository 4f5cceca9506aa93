/*
 * A remote error type whose two constructors pass every argument unchanged to
 * RemoteErrorException, the second also passing an inner exception. It adds no members, so it
 * differs from its base only by type, which catch clauses can test.
 */
using System;
using System.Collections.Generic;

namespace CalsaTra.Domain.Exceptions.RemoteError
{
    public class InternalServerRemoteException : RemoteErrorException
    {
        public InternalServerRemoteException(string message, int? responseCode, int? errorCode, string errorMessage,
            Dictionary<string, string> additionalInfo, Action<string, Exception> logAction)
            : base(message, responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }

        public InternalServerRemoteException(string message, Exception ex, int? responseCode, int? errorCode, string errorMessage,
            Dictionary<string, string> additionalInfo, Action<string, Exception> logAction)
            : base(message, ex, responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }
    }
}
