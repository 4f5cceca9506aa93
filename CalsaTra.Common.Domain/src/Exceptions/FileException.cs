/*
 * Domain exception for file failures; it always wraps a cause and calls the log action.
 */
using System;

namespace CalsaTra.Common.Domain.Exceptions {
	public class FileException : DomainException {
		public FileException(string message, Exception innerException, Action<string, Exception> logAction)
			: base(message, innerException, logAction) { }
	}
}
