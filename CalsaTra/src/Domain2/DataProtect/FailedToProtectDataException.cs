/*
 * Domain exception for data protection failures, created with a message and optionally an inner
 * exception.
 */
using System;
using CalsaTra.Domain2.Exceptions;

namespace CalsaTra.Domain2.DataProtect;

public class FailedToProtectDataException : DomainException
{
    public FailedToProtectDataException(string message, Exception ex) : base(message, ex) { }
    public FailedToProtectDataException(string message) : base(message) { }
}
