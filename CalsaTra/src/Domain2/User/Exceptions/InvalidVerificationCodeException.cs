using System;
using CalsaTra.Domain2.Exceptions;

namespace CalsaTra.Domain2.User.Exceptions;

public class InvalidVerificationCodeException : RemoteErrorException
{
    /// <summary>
    /// Fixed remote error code 301046 marks an invalid verification code.
    /// </summary>
    public InvalidVerificationCodeException(string message, Exception ex) : base(message, ex, 301046) { }
}
