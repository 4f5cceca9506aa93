/*
 * Runs queued asynchronous actions in turn and retries each failed action every three seconds for
 * as long as the exception filter accepts the error. Enqueue adds an action and then hands the
 * draining of the queue to the lock's DoIfNotLocked. Flush instead waits for the lock and drains
 * everything that is left. Both paths dequeue from the same concurrent queue, so an action is
 * taken out only once.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace CalsaTra.Infrastructure.Analytics
{
		public sealed class ActionsQueue
		{
			private readonly Func<Exception, bool> _exceptionsFilter;
			private readonly ConcurrentQueue<Func<Task>> _actionQueue = new();
			private readonly AsyncLock _lock = new();

			public ActionsQueue(Func<Exception, bool> exceptionsFilter)
			{
				_exceptionsFilter = exceptionsFilter;
			}

		public async Task Enqueue(Func<Task> action)
		{
			_actionQueue.Enqueue(action);
			await ProcessAll();
		}

		public async Task Flush()
		{
			using (await _lock.LockAsync())
			{
				while (_actionQueue.TryDequeue(out Func<Task> result))
				{
					await ProcessOne(result);
				}
			}
		}

		private async Task ProcessAll()
			=> await _lock.DoIfNotLocked(async()=>
					{
						while (_actionQueue.TryDequeue(out Func<Task> result))
						{
							await ProcessOne(result);
						}
					}
				);

		private async Task ProcessOne(Func<Task> action)
		{
			// keep trying forever to process the item
			while (true)
			{
				try
				{
					await action();
					break;
				}
				catch (Exception ex) when (_exceptionsFilter(ex))
				{
					await Task.Delay(3000);
				}
			}
		}
	}
}
