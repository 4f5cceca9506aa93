using System;

namespace CalsaTra.ServiceContracts.Exceptions
{
    /// <summary>
    /// A service domain error with no contract type of its own; it keeps the original message.
    /// </summary>
    public class OtherDomainException : ServerHandledException
    {
        public OtherDomainException(Exception innerException) : base(innerException.Message, innerException)
        {
        }
    }
}
