/*
 * Runs work on the WPF application's dispatcher thread, in awaitable and fire-and-forget forms.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using CalsaTra.Common.Domain.MainThread;

namespace CalsaTra.MainThread
{
    public class UiMainThread : IMainThread
    {
        public Task InvokeAsync(Action action)
        {
            // Returns null rather than a task when there is no current Application or dispatcher.
            return Application.Current?.Dispatcher?.InvokeAsync(action)?.Task;
        }

        public Task<T> InvokeAsync<T>(Func<T> func)
        {
            return Application.Current?.Dispatcher?.InvokeAsync(func)?.Task;
        }

        public async Task InvokeAsync(Func<Task> func)
        {
            // The outer await waits for func to run on the dispatcher and hand back its task; the
            // inner await waits for that task, so completion and exceptions come from the async
            // work itself.
            await await InvokeAsync<Task>(func);
        }

        public async Task<R> InvokeAsync<R>(Func<Task<R>> func)
        {
            return await await InvokeAsync<Task<R>>(func);
        }

        public void ScheduleInEventQueue(Action action)
        {
            // Queues without waiting, and does nothing when there is no application.
            Application.Current?.Dispatcher?.BeginInvoke(action);
        }
    }
}
