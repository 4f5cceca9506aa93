/*
 * Delivers published messages to subscribed listeners by matching the message's class chain and
 * interfaces against the IListen<T> types each listener implements. Publish takes a snapshot of
 * the matching handler calls under a lock. It then runs all IVipListen handlers before any regular
 * ones, posting each call to the main thread and awaiting both the posting and the handlers
 * themselves. Reflection results are cached per message type and per closed IListen<T>, so
 * repeated publishes do not resolve interfaces or handle methods again. With ignoreExceptions,
 * exceptions from a handler are logged and swallowed instead of faulting the publish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.MainThread;

namespace CalsaTra.Domain.Events
{
    public class EventsBroker : IEvents
    {
        private readonly IMainThread _mainThread;
        private readonly ILog _log;

        /// <summary>
        /// Subscribe inserts at index 0, so the newest subscribers are posted first within each
        /// priority group.
        /// </summary>
        private readonly List<IListen> _allListeners = new List<IListen>();
        /// <summary>
        /// Guards the listener list so that Subscribe, Unsubscribe and the snapshot in Publish
        /// never run interleaved.
        /// </summary>
        private readonly object _allListenersLock = new object();
        /// <summary>
        /// Makes posting to the main thread one publish batch at a time, so handler calls from
        /// concurrent publishes are not interleaved in the queue.
        /// </summary>
        private readonly object _postToQueueLock = new object();

        private readonly Dictionary<Type, Type[]> _applicableInterfacesCache = new Dictionary<Type, Type[]>();
        /// <summary>
        /// Holds one compiled delegate per closed IListen&lt;T&gt;; each delegate calls that
        /// interface's single method with the listener and the message passed as objects.
        /// </summary>
        private readonly Dictionary<Type, Func<object, object, Task>> _handleFuncs = new Dictionary<Type, Func<object, object, Task>>();

        public EventsBroker(IMainThread mainThread, ILog log)
        {
            _mainThread = mainThread;
            _log = log;
        }

        public async Task Publish(object message, bool ignoreExceptions = false)
        {
            // Looked up outside the listener lock; the interfaces cache is guarded by its own lock.
            var applicableInterfaces = GetApplicableIListenInterfaces(message.GetType());
            var vipFuncs = new List<Func<Task>>();
            var regularFuncs = new List<Func<Task>>();

            lock (_allListenersLock)
            {
                foreach (var listener in _allListeners)
                {
                    // A listener that implements IListen for both the message class and one of its
                    // base classes or interfaces gets one handler call for each such interface.
                    var funcs = applicableInterfaces
                        .Where(iListenType => iListenType.IsInstanceOfType(listener))
                        .Select(iListenType => CreateFunc(listener, message, iListenType, ignoreExceptions));

                    (listener is IVipListen ? vipFuncs : regularFuncs).AddRange(funcs);
                }
            }

            // VIP handlers are awaited in full before any regular handler is posted, so regular
            // listeners see what the VIP handlers did.
            await PublishInternal(vipFuncs, message);
            await PublishInternal(regularFuncs, message);
        }

        public void Subscribe(IListen subscriber)
        {
            lock (_allListenersLock)
            {
                if (!_allListeners.Contains(subscriber))
                {
                    // List.Contains skips a subscriber that is already registered, so subscribing
                    // twice does not double the deliveries.
                    _allListeners.Insert(0, subscriber);
                }
            }
        }
        
        public void Unsubscribe(IListen subscriber)
        {
            lock (_allListenersLock)
            {
                // Removing a subscriber that is not registered does nothing. A publish that
                // already took its snapshot still calls a subscriber removed here.
                _allListeners.Remove(subscriber);
            }
        }

        private Type[] GetApplicableIListenInterfaces(Type msgType)
        {
            lock (_applicableInterfacesCache)
            {
                if (_applicableInterfacesCache.TryGetValue(msgType, out var value))
                    return value;

                return _applicableInterfacesCache[msgType] = GetAllApplicableTypes(msgType).Select(t => typeof(IListen<>).MakeGenericType(t)).ToArray();
            }
        }

        private IEnumerable<Type> GetAllApplicableTypes(Type msgType)
        {
            // Walks from the message type up its base classes and stops before object, so
            // IListen<object> is never matched. GetInterfaces then adds every interface, inherited
            // ones included.
            for (var t = msgType; t != typeof(object); t = t.BaseType)
            {
                yield return t;
            }

            foreach (var interfaceType in msgType.GetInterfaces())
            {
                yield return interfaceType;
            }
        }

        private Func<Task> CreateFunc(IListen listener, object message, Type iListenType, bool ignoreExceptions)
        {
            // The handle delegate is resolved once when the closure is built, not each time the
            // closure runs.
            var handleFunc = GetHandleFunc(iListenType);

            return () =>
            {
                var msgName = message.GetType().Name;
                var listenerName = listener.GetType().Name;
                
                _log.Info($"Publishing {msgName} to {listenerName}");
                
                var task = handleFunc(listener, message);
                // This continuation only logs the final status. It is neither awaited nor
                // returned, so the returned task does not wait for that log line.
                task.ContinueWith(t => _log.Info($"{msgName} processed by {listenerName} ({t.Status})"));

                if (ignoreExceptions)
                {
                    // Replaces the task with a continuation that logs every inner exception and
                    // marks it handled. The task returned to the caller then completes normally
                    // even when the handler faults or is cancelled.
                    task = task.ContinueWith(t =>
                        t.Exception?.Handle(ex =>
                        {
                            _log.Error($"{listenerName} threw exception while handling {msgName}", ex);
                            return true; //handled
                        })
                    );
                }

                return task;
            };
        }

        private Func<object, object, Task> GetHandleFunc(Type iListenType)
        {
            if (_handleFuncs.TryGetValue(iListenType, out var value))
                return value;

            // Single() throws unless the IListen<T> type declares exactly one method. That
            // MethodInfo is turned into a reusable delegate.
            return _handleFuncs[iListenType] = ReflectionMethodCallHelper.OptimizeToFunc<Task>((MethodInfo)iListenType.GetMethods().Single());
        }

        private async ValueTask PublishInternal(IEnumerable<Func<Task>> funcs, object message)
        {
            // Returns early without taking the lock or touching the main thread when no listener
            // matched.
            if (!funcs.Any())
                return;

            Task<Task>[] postedTasks;
            lock (_postToQueueLock)
            {
                // Each InvokeAsync result is optional: when it holds a value, that value is a
                // Task<Task> whose result is the handler's task. When it is empty, the handler is
                // dropped and a warning is logged.
                postedTasks = funcs
                    .Select(f => _mainThread.InvokeAsync(f))
                    .Where(optionalTask =>
                    {
                        if (optionalTask.HasValue)
                            return true;

                        _log.Warn($"Couldn't publish message {message}, because Current.Dispatcher is NULL");
                        return false;
                    })
                    .Select(optionalTask => optionalTask.Value)
                    .ToArray();
            }

            // The inner WhenAll waits until every function has run on the main thread and gives
            // back their handler tasks. The outer WhenAll waits for those handlers, so an
            // exception a handler did not swallow surfaces here.
            await Task.WhenAll(await Task.WhenAll(postedTasks));
        }

    }

    public static class EventsExtensions
    {
        /// <summary>
        /// Starts Publish with exceptions ignored and drops the returned task, so the caller goes
        /// on while handlers may still be queued.
        /// </summary>
        public static void PublishAndForget(this IEvents events, object message)
        {
            events.Publish(message, true);
        }
    }
   
}
