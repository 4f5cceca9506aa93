/*
 * Hand-written fakes shared by the domain tests: a log that drops everything, a settable clock, a
 * timer that runs its task only when told, an in-memory repository, a connection counter, an event
 * recorder and a broker factory. Together they let a test decide when each timer fires and what
 * each store holds.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Repository;
using CalsaTra.Domain.AutoConnect;
using CalsaTra.Domain.Timer;

namespace CalsaTra.Domain.Tests
{
    public class NullLog : ILog
    {
        public void Init(string context) { }
        public void Info(string message = null, Exception exception = null) { }
        public void Warn(string message = null, Exception exception = null) { }
        public void Error(string message = null, Exception exception = null) { }
        public void Fatal(string message = null, Exception exception = null) { }
        public Task Dispose() => Task.CompletedTask;
    }

    public class Clock : IDateTime
    {
        /// <summary>
        /// A fixed UTC moment, so time-based code sees the same value on every run; tests move it
        /// by setting Now.
        /// </summary>
        public DateTime Now { get; set; } = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
    }

    /// <summary>A timer that fires only when the test says so.</summary>
    public class ManualTimer : ITimer
    {
        /// <summary>
        /// Holds at most one task: a new schedule replaces the earlier one, and Stop clears it.
        /// </summary>
        private Func<Task> _scheduled;
        public TimeSpan? Due { get; private set; }
        public void ScheduleOnce(TimeSpan interval, Func<Task> task) => (Due, _scheduled) = (interval, task);
        /// <summary>
        /// The action is wrapped into a task-returning function, so both overloads share one slot.
        /// </summary>
        public void ScheduleOnce(TimeSpan interval, Action action) => ScheduleOnce(interval, () => SyncTask.Run(action));
        /// <summary>
        /// A big delay is recorded as 60 minutes, which only Due reveals.
        /// </summary>
        public void ScheduleWithBigDelay(Func<Task> task) => ScheduleOnce(TimeSpan.FromMinutes(60), task);
        public void Stop() => (Due, _scheduled) = (null, null);
        /// <summary>
        /// The slot is cleared before invoking, so a task that reschedules itself keeps its new
        /// schedule; with nothing scheduled, the returned task is already complete.
        /// </summary>
        public Task Fire() { var f = _scheduled; Stop(); return f?.Invoke() ?? Task.CompletedTask; }
    }

    /// <summary>The service's database, kept in memory.</summary>
    public class MemoryRepository : IRepository
    {
        /// <summary>
        /// Keyed by type and id together, so one id can hold one value per type, just as Get and
        /// Delete take T.
        /// </summary>
        private readonly Dictionary<(Type, string), object> _items = new();
        public event EventHandler<string> RepositoryInaccessible;
        public event EventHandler RepositoryDeleted;
        public Task<Option<T>> Get<T>(string id) where T : class
            => Task.FromResult(_items.TryGetValue((typeof(T), id), out var v) ? (Option<T>)(T)v : Option<T>.None);
        public Task<bool> Delete<T>(string id) where T : class => Task.FromResult(_items.Remove((typeof(T), id)));
        public Task Overwrite<T>(string id, Option<T> newValue) where T : class
        {
            // Overwriting with None removes the entry, so a later Delete returns false.
            if (newValue.HasValue) _items[(typeof(T), id)] = newValue.Value; else _items.Remove((typeof(T), id));
            return Task.CompletedTask;
        }
        /// <summary>
        /// Calls the function with the current value, writes only when it reports a change, and
        /// returns that flag.
        /// </summary>
        public async Task<bool> Modify<T>(string id, Func<Option<T>, (Option<T>, bool)> modifyFunc) where T : class
        {
            var (value, changed) = modifyFunc(await Get<T>(id));
            if (changed) await Overwrite(id, value);
            return changed;
        }
        public Task Dispose() => Task.CompletedTask;
    }

    /// <summary>Counts the connections the code asks for.</summary>
    public class Connection : IAutomaticConnection
    {
        /// <summary>
        /// A public field, so tests can assert the count directly.
        /// </summary>
        public int Ensured;
        public Task EnsureConnection() { Ensured++; return Task.CompletedTask; }
    }

    /// <summary>Collects the messages of one type that the broker delivers.</summary>
    public class Recorder<T> : IListen<T>
    {
        public readonly List<T> Got = new();
        /// <summary>
        /// Subscribing in the constructor means creating the recorder is enough to start
        /// collecting.
        /// </summary>
        public Recorder(IEvents events) => events.Subscribe(this);
        public Task Handle(T e) { Got.Add(e); return Task.CompletedTask; }
    }

    public static class Broker
    {
        /// <summary>
        /// Each call returns a new broker, so tests do not share subscriptions.
        /// </summary>
        public static EventsBroker Create() => new EventsBroker(new InlineMainThread(), new NullLog());
    }
}
