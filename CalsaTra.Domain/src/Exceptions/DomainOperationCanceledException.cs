using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Exceptions
{
    /// <summary>
    /// Thrown when a operation which is used with cancellation token threw a <see cref="System.OperationCanceledException"/>
    /// </summary>
    public class DomainOperationCanceledException: DomainException
    {
        /// <summary>
        /// The inner exception keeps the original cancellation for logging.
        /// </summary>
        public DomainOperationCanceledException(string message, Exception innerException, Action<string, Exception> logAction) : base(message, innerException, logAction){}
    }
}
