/*
 * Domain exception that RepositoryInaccessibleHandler catches around IOsMessageBox.Show; its
 * arguments go to DomainException.
 */
using CalsaTra.Common.Domain.Exceptions;
using System;

namespace CalsaTra.Service.Domain.OsMessageBox
{
    public class MessageBoxException : DomainException
    {
        public MessageBoxException(string message, Exception innerException, Action<string, Exception> logAction) :
            base(message, innerException, logAction)
        {
        }
    }
}
