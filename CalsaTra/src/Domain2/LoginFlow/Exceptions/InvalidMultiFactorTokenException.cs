/*
 * Remote error exception that always passes the fixed error code 1008 along with its message.
 */
using System;
using CalsaTra.Domain2.Exceptions;

namespace CalsaTra.Domain2.LoginFlow.Exceptions;

public class InvalidMultiFactorTokenException : RemoteErrorException
{
    public InvalidMultiFactorTokenException(string message, Exception ex) : base(message, ex, 1008) { }
}
