/*
 * Implements in-process publish/subscribe. A listener registers as IListen and receives every
 * message whose runtime type, base classes or interfaces match an IListen<T> it implements.
 * Publish builds one handler call per matching interface while holding the listener lock.
 * IVipListen listeners' calls run first, and each batch is dispatched through
 * IMainThread.InvokeAsync and fully awaited before the next. Reflection work is cached: the
 * matching IListen<T> types per message type, and the Handle delegates per IListen<T> type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;

namespace CalsaTra.Common.Domain.Events {
	public class EventsBroker : IEvents {
		private readonly IMainThread _mainThread;
		private readonly ILog _log;
		/// <summary>
		/// Subscribe inserts at index 0, so later subscribers are dispatched before earlier ones
		/// within a batch.
		/// </summary>
		private readonly List<IListen> _allListeners = new List<IListen>();
		private readonly object _allListenersLock = new object();
		private readonly object _postToQueueLock = new object();

		private readonly ConcurrentDictionary<Type, Type[]> _applicableInterfacesCache =
			new ConcurrentDictionary<Type, Type[]>();

		/// <summary>
		/// This plain Dictionary is only reached from Publish while _allListenersLock is held,
		/// which serialises its writes.
		/// </summary>
		private readonly Dictionary<Type, Func<object, object, Task>> _handleFuncs
			= new Dictionary<Type, Func<object, object, Task>>();

		public EventsBroker(IMainThread mainThread, ILog log) {
			_mainThread = mainThread;
			_log = log;
		}

		public async Task Publish(object message, bool ignoreExceptions = false) {
			Type[] applicableIListenInterfaces = GetApplicableIListenInterfaces(message.GetType());

			var vipFuncs = new List<Func<Task>>();
			var regularFuncs = new List<Func<Task>>();
			lock (_allListenersLock) {
				foreach (IListen listener in _allListeners) {
					var funcList = listener is IVipListen ? vipFuncs : regularFuncs;

					// A listener implementing several matching interfaces, such as
					// IListen<Derived> and IListen<Base>, gets one call for each.
					funcList.AddRange(applicableIListenInterfaces
					                  .Where(iListenType => iListenType.IsInstanceOfType(listener))
					                  .Select(iListenType => CreateFunc(listener, message, iListenType, ignoreExceptions)));
				}
			}

			// Regular listeners are not dispatched until every VIP call has completed.
			await PublishInternal(vipFuncs, message);
			await PublishInternal(regularFuncs, message);
		}

		public void Subscribe(IListen subscriber) {
			lock (_allListenersLock) {
				// Subscribing the same listener twice has no effect.
				if (!_allListeners.Contains(subscriber))
					_allListeners.Insert(0, subscriber);
			}
		}

		public void Unsubscribe(IListen subscriber) {
			lock (_allListenersLock) {
				_allListeners.Remove(subscriber);
			}
		}

		private Type[] GetApplicableIListenInterfaces(Type msgType) {
			return _applicableInterfacesCache.TryGetValue(msgType, out Type[] list) ? list :
				       _applicableInterfacesCache[msgType]
					       = GetAllApplicableTypes(msgType)
					         .Select(t => typeof(IListen<>).MakeGenericType(t))
					         .ToArray();
		}

		private IEnumerable<Type> GetAllApplicableTypes(Type msgType) {
			// Walks the class chain up to but excluding object, then yields the interfaces. For
			// class B : A this yields B, A, and then each interface B implements.
			for (Type t = msgType; t != typeof(object); t = t.BaseType)
				yield return t;

			foreach (Type interfaceType in msgType.GetInterfaces())
				yield return interfaceType;
		}

		private Func<Task> CreateFunc(IListen listener, object message, Type iListenType, bool ignoreExceptions) {
			var handleFunc = GetHandleFunc(iListenType);
			return () => {
				string msgName = message.GetType().Name;
				string listenerName = listener.GetType().Name;
				
				_log.Info($"Publishing {msgName} to {listenerName}");

				var task = handleFunc(listener, message);

				// This logging continuation is not returned; it records the final status whether
				// the handler succeeded or failed.
				task.ContinueWith(t => _log.Info($"{msgName} processed by {listenerName} ({t.Status})"));
				// With ignoreExceptions the returned task becomes a continuation that logs each
				// inner exception and marks it handled, so awaiting it does not throw.
				if (ignoreExceptions) {
					task = task.ContinueWith(t => {
						t.Exception?.Handle(ex => {
							_log.Error($"{listenerName} threw exception while handling {msgName}", ex);
							return true;
						});
					});
				}

				return task;
			};
		}

		private Func<object, object, Task> GetHandleFunc(Type iListenType) {
			return _handleFuncs.TryGetValue(iListenType, out var handleFunc)
				? handleFunc
				: _handleFuncs[iListenType] = iListenType.GetMethods().Single().OptimizeToFunc<Task>();
		}

		private async ValueTask PublishInternal(IEnumerable<Func<Task>> funcs, object message) {
			if (!funcs.Any())
				return;

			Task[] publishTasks;
			// Holding the lock keeps one batch's InvokeAsync calls together, so concurrent
			// publishes do not interleave their dispatches.
			lock (_postToQueueLock) {
				publishTasks = funcs
				               .Select(f => _mainThread.InvokeAsync(f))
				               .Where(optionalTask => {
					               // A null task from InvokeAsync means nothing was scheduled, so
					               // that call is dropped with a warning instead of being awaited.
					               if (optionalTask != null)
						               return true;

					               _log.Warn($"Couldn't publish message {message}, because Current.Dispatcher is NULL");
					               return false;
				               }).ToArray();
			}

			await Task.WhenAll(publishTasks);
		}
	}
}
