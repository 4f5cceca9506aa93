/*
 * Domain exception with constructors for a message alone or a message with an inner exception,
 * both forwarding unchanged to DomainException.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Exceptions
{
    public class MqttException : DomainException
    {
        public MqttException(string message, Action<string, Exception> logAction) : base(message, logAction)
        {
        }

        public MqttException(string message, Exception innerException, Action<string, Exception> logAction) : base(message, innerException, logAction)
        {
        }
    }
}
