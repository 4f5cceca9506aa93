/*
 * Test doubles for the domain interfaces. RecordingLog keeps each message prefixed with its level,
 * InlineMainThread runs work synchronously on the caller, and RecordingEvents stores published
 * messages for later inspection. The concurrent queue and blocking collection let handlers that
 * finish on other threads record safely.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;

namespace CalsaTra.Common.Domain.Tests
{
    internal class RecordingLog : ILog
    {
        public string Context { get; private set; }
        public ConcurrentQueue<string> Lines { get; } = new ConcurrentQueue<string>();
        public void Init(string context) => Context = context;
        /// <summary>
        /// Only the level and message text are kept, not the exception; the tests match these lines
        /// with StartsWith.
        /// </summary>
        public void Info(string message = null, Exception exception = null) => Lines.Enqueue($"info {message}");
        public void Warn(string message = null, Exception exception = null) => Lines.Enqueue($"warn {message}");
        public void Error(string message = null, Exception exception = null) => Lines.Enqueue($"error {message}");
        public void Fatal(string message = null, Exception exception = null) => Lines.Enqueue($"fatal {message}");
        public Task Dispose() => Task.CompletedTask;
    }

    /// <summary>Runs the work at once on the calling thread; returns null tasks when not running.</summary>
    internal class InlineMainThread : IMainThread
    {
        /// <summary>
        /// Only the InvokeAsync(Func&lt;Task&gt;) overload checks Running; the other overloads run
        /// their work regardless.
        /// </summary>
        public bool Running { get; set; } = true;
        public Task InvokeAsync(Action action) { action(); return Task.CompletedTask; }
        public Task<T> InvokeAsync<T>(Func<T> func) => Task.FromResult(func());
        /// <summary>
        /// When not running this returns null rather than a task, and awaiting null would throw, so
        /// a caller has to check the result first.
        /// </summary>
        public Task InvokeAsync(Func<Task> func) => Running ? func() : null;
        public Task<R> InvokeAsync<R>(Func<Task<R>> func) => func();
        public void ScheduleInEventQueue(Action action) => action();
    }

    /// <summary>Keeps every published message.</summary>
    public class RecordingEvents : IEvents
    {
        private readonly BlockingCollection<object> _published = new BlockingCollection<object>();
        /// <summary>
        /// The ignoreExceptions flag has no effect here, and Subscribe keeps no subscribers, so no
        /// message is ever delivered to a listener.
        /// </summary>
        public Task Publish(object message, bool ignoreExceptions = false) { _published.Add(message); return Task.CompletedTask; }
        public void Subscribe(IListen subscriber) { }
        public void Unsubscribe(IListen subscriber) { }
        /// <summary>
        /// Copies the messages currently held without removing them, unlike Take, which consumes
        /// them.
        /// </summary>
        public List<object> Snapshot() => _published.ToList();
        /// <summary>Takes the oldest message not taken yet, waiting up to ten seconds for one.</summary>
        public object Take() => _published.TryTake(out var message, 10000) ? message : throw new TimeoutException();
    }
}
