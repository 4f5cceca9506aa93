/*
 * Abstract root of the domain exceptions; its protected constructors mirror Exception's, so only
 * subclasses can be created.
 */
using System;

namespace CalsaTra.Domain2.Exceptions
{
    /// <summary>
    /// Exception indicating that something went wrong.
    /// </summary>
    public abstract class DomainException : Exception
    {
        protected DomainException() { }
            
        protected DomainException(string message) : base(message) { }

        protected DomainException(string message, Exception innerException) : base(message, innerException) { }
    }
}
