/*
 * General concrete domain exception taking a message and an optional inner exception.
 */
namespace CalsaTra.Domain2.Exceptions;

using System;

public class OtherDomainException : DomainException
{
    public OtherDomainException(string message, Exception ex) : base(message, ex) { }
    public OtherDomainException(string message) : base(message) { }
}
