/*
 * Base for domain exceptions; the message constructors call a caller-supplied log action with the
 * message and the new exception during construction.
 */
using System;

namespace CalsaTra.Common.Domain.Exceptions {
	public abstract class DomainException : Exception {
		protected DomainException() { }
		protected DomainException(string message, Action<string, Exception> logAction) : base(message) {
			logAction(message, this);
		}

		protected DomainException(string message, Exception innerException, Action<string, Exception> logAction) :
			base(message,
			     innerException) {
			logAction(message, this);
		}
	}
}
