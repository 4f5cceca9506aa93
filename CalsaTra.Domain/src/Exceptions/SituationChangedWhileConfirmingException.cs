/*
 * Domain exception with a message-only constructor and one with an inner exception. Both forward
 * straight to DomainException and add no state or behaviour of their own.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Exceptions
{
    public class SituationChangedWhileConfirmingException : DomainException
    {
        public SituationChangedWhileConfirmingException(string message, Action<string, Exception> logAction) : base(message, logAction)
        {

        }
    
        public SituationChangedWhileConfirmingException(string message, Exception innerException, Action<string, Exception> logAction) : base(message, innerException, logAction)
        {
    
        }
    }
}
