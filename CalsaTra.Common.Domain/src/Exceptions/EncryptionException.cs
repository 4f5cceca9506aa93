/*
 * Domain exception for encryption failures, optionally wrapping the cause; constructing it calls
 * the supplied log action.
 */
using System;

namespace CalsaTra.Common.Domain.Exceptions {
	public class EncryptionException : DomainException {
		public EncryptionException(string message, Exception innerException, Action<string, Exception> logAction)
			: base(message, innerException, logAction) { }

		public EncryptionException(string message, Action<string, Exception> logAction)
			: base(message, logAction) { }
	}
}
