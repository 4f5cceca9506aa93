/*
 * Provides a single dedicated thread for running delegates in queue order. StartAsync creates a
 * SingleThreadSynchronizationContext and runs its message loop on a thread-pool task. Each
 * InvokeAsync overload packs its delegate, and any argument, into an object state with a matching
 * static adapter. InvokeInternal waits for the context's scheduler and then starts the adapter on
 * it, so the delegate runs on the loop thread. StopAsync closes the queue and waits for the loop
 * to drain or for cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Boot;
using Void = DalnoTro.Utils.Void;

namespace CalsaTra.Infrastructure.MainThread
{
    public class MainThread : IMainThread, IManagedLifecycle
    {
        private readonly ILog _log;
        private SingleThreadSynchronizationContext _context;
        /// <summary>
        /// Starts as a completed task so that StopAsync before StartAsync returns without waiting.
        /// </summary>
        private Task _workerTask = Task.CompletedTask;

        public MainThread(ILog log)
        {
            _log = log;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            return SyncTask.Run(() =>
            {
                // The context exists before the loop starts. Callers of InvokeAsync can therefore
                // already await its Scheduler, which completes once RunOnCurrentThread begins.
                _context = new SingleThreadSynchronizationContext((msg, exception) => _log.Error(msg, exception));
                // The loop occupies this pool thread until Stop. The token only prevents the task
                // from starting if it is cancelled before the task is scheduled.
                _workerTask = Task.Run(() => _context.RunOnCurrentThread(), cancellationToken);
            });
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            _context?.Stop();
            // The delay ends only when cancellationToken is cancelled, and WhenAny does not
            // rethrow that cancellation. StopAsync therefore returns when the loop finishes or on
            // cancellation, whichever comes first.
            await Task.WhenAny(_workerTask, Task.Delay(Timeout.Infinite, cancellationToken));
            _context = null;
        }

        public Task InvokeAsync(Action action)
        {
            return InvokeInternal(ActionToNeededFunc, action);
        }


        public Task InvokeAsync(Action<object> action, object arg)
        {
            return InvokeInternal(ActionWithArgToNeededFunc, (action, arg));
        }

        public async Task InvokeAsync(Func<Task> func)
        {
            // The outer await waits for the delegate to be started on the loop thread and to
            // return its Task. The inner await waits for that returned Task, so continuations
            // inside it run on the main-thread context.
            await await InvokeInternal(FuncToNeededFunc<Task>, func);
        }

        public async Task InvokeAsync(Func<object, Task> func, object arg)
        {
            await await InvokeInternal(FuncWithArgToNeededFunc<Task>, (func, arg));
        }

        public async Task<TResult> InvokeAsync<TResult>(Func<Task<TResult>> func)
        {
            return await await InvokeInternal(FuncToNeededFunc<Task<TResult>>, func);
        }

        public async Task<TResult> InvokeAsync<TResult>(Func<object, Task<TResult>> func, object arg)
        {
            return await await InvokeInternal(FuncWithArgToNeededFunc<Task<TResult>>, (func, arg));
        }

        public Task<TResult> InvokeAsync<TResult>(Func<TResult> func)
        {
            // The task from InvokeInternal is returned directly; an exception thrown by func
            // faults this task.
            return InvokeInternal(FuncToNeededFunc<TResult>, func);
        }

        public async Task<TResult> InvokeAsync<TResult>(Func<object, TResult> func, object arg)
        {
            return await InvokeInternal(FuncWithArgToNeededFunc<TResult>, (func, arg));
        }

        /// <summary>
        /// Fire-and-forget. Faults of type MainThreadNotRunningException are dropped silently, and
        /// any other fault is logged from a default-scheduler continuation.
        /// </summary>
        public void ScheduleInEventQueue(Action action)
        {
            InvokeAsync(action).ContinueWith(t =>
                {
                    var exc = t.Exception.GetBaseException();
                    if (exc is MainThreadNotRunningException) return;
                    _log.Error("Scheduled main-thread action failed.", exc);
                }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted,
                TaskScheduler.Default);
        }

        /// <summary>
        /// The adapters cast the boxed state back to the original delegate shape. Returning Void
        /// lets actions share the generic Func&lt;object, TResult&gt; path.
        /// </summary>
        private static Void ActionToNeededFunc(object o)
        {
            ((Action)o)();
            return new Void();
        }

        private static Void ActionWithArgToNeededFunc(object o)
        {
            var (action, arg) = ((Action<object>, object))o;
            action(arg);
            return new Void();
        }

        private static TResult FuncToNeededFunc<TResult>(object o)
        {
            return ((Func<TResult>)o)();
        }

        private static TResult FuncWithArgToNeededFunc<TResult>(object o)
        {
            var (func, arg) = ((Func<object, TResult>, object))o;
            return func(arg);
        }

        /// <summary>
        /// Awaiting _context.Scheduler holds work until the loop thread has registered its
        /// scheduler. Passing state through StartNew lets the static adapters run without closures.
        /// </summary>
        private async Task<TResult> InvokeInternal<TResult>(Func<object, TResult> func, object state)
        {
            return await new TaskFactory().StartNew(func, state, CancellationToken.None,
                TaskCreationOptions.DenyChildAttach, await _context.Scheduler);
        }
    }
}
