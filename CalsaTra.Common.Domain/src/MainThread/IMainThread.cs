/*
 * Contract for running actions or functions on the main thread and awaiting their results, or
 * queueing work without waiting.
 */
using System;
using System.Threading.Tasks;

namespace CalsaTra.Common.Domain.MainThread {
	public interface IMainThread {
		Task InvokeAsync(Action action);
		Task<T> InvokeAsync<T>(Func<T> func);
		Task InvokeAsync(Func<Task> func);
		Task<R> InvokeAsync<R>(Func<Task<R>> func);
		void ScheduleInEventQueue(Action action);
	}
}
