using System;
using CalsaTra.Domain2.Exceptions;

namespace CalsaTra.Domain2.User.Exceptions;

public class InvalidPhoneNumberException : RemoteErrorException
{
    /// <summary>
    /// Fixed remote error code 301016 marks a rejected phone number.
    /// </summary>
    public InvalidPhoneNumberException(string message, Exception ex) : base(message, ex, 301016) { }
}
