/*
 * Wraps BlockingTaskRunQueue so callers can await queued work: each item completes a
 * TaskCompletionSource with its result or exception.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace CalsaTra.Common.Domain.Utils {
	public class AwaitableBlockingTaskRunQueue {
		private readonly BlockingTaskRunQueue<object> _queue = new BlockingTaskRunQueue<object>();

		public Task Enqueue(Action action) {
			return Enqueue(() => {
				action();
				return new DalnoTro.Utils.Void();
			});
		}

		/// <summary>
		/// Exceptions from func are captured in the returned task instead of escaping into the
		/// queue's worker.
		/// </summary>
		public Task<TResult> Enqueue<TResult>(Func<TResult> func) {
			var tcs = new TaskCompletionSource<TResult>();
			_queue.Enqueue(_ => {
				try {
					tcs.SetResult(func());
				}
				catch (Exception ex) {
					tcs.SetException(ex);
				}
			}, null);

			return tcs.Task;
		}
	}
}
