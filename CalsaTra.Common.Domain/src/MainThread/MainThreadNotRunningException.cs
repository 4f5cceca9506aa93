/*
 * Raised when work cannot run because the main thread is not running. Both constructors use a
 * fixed message and call the log action, and one also keeps the cause.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Common.Domain.MainThread {
	public class MainThreadNotRunningException : DomainException {
		public MainThreadNotRunningException(Action<string, Exception> logAction) : base(
			message: "Main thread is not running.",
			logAction: logAction) { }

		public MainThreadNotRunningException(Exception exception, Action<string, Exception> logAction) : base(
			message: "Main thread is not running.",
			innerException: exception,
			logAction: logAction) { }
	}
}
