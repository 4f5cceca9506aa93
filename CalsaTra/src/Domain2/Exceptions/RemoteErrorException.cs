/*
 * Domain exception that keeps a nullable numeric ErrorCode next to its message, with or without an
 * inner exception.
 */
using System;

namespace CalsaTra.Domain2.Exceptions;

public class RemoteErrorException : DomainException
{
    public RemoteErrorException(string message, Exception ex, int? errorCode) : base(message, ex)
    {
        ErrorCode = errorCode;
    }

    public RemoteErrorException(string message, int? errorCode) : base(message)
    {
        ErrorCode = errorCode;
    }

    public int? ErrorCode { get; }
}
