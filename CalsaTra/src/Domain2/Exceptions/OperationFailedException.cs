/*
 * Concrete domain exception for a failed operation, with or without an inner exception.
 */
using System;

namespace CalsaTra.Domain2.Exceptions;

public class OperationFailedException : DomainException
{
    public OperationFailedException(string message, Exception ex) : base(message, ex) { }
    public OperationFailedException(string message) : base(message) { }
}
