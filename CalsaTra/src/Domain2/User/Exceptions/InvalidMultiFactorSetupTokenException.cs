using System;
using CalsaTra.Domain2.Exceptions;

namespace CalsaTra.Domain2.User.Exceptions;

public class InvalidMultiFactorSetupTokenException : RemoteErrorException
{
    /// <summary>
    /// Fixed remote error code 301022 marks an invalid MFA setup token.
    /// </summary>
    public InvalidMultiFactorSetupTokenException(string message, Exception ex) : base(message, ex, 301022) { }
}
