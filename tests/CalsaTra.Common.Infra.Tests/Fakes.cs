using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;

namespace CalsaTra.Common.Infra.Tests
{
    internal class RecordingLog : ILog
    {
        public string Context { get; private set; }
        public ConcurrentQueue<string> Lines { get; } = new ConcurrentQueue<string>();
        public void Init(string context) => Context = context;
        public void Info(string message = null, Exception exception = null) => Lines.Enqueue($"info {message}");
        public void Warn(string message = null, Exception exception = null) => Lines.Enqueue($"warn {message}");
        public void Error(string message = null, Exception exception = null) => Lines.Enqueue($"error {message}");
        public void Fatal(string message = null, Exception exception = null) => Lines.Enqueue($"fatal {message}");
        public Task Dispose() => Task.CompletedTask;
    }

    internal class InlineMainThread : IMainThread
    {
        public Task InvokeAsync(Action action) { action(); return Task.CompletedTask; }
        public Task<T> InvokeAsync<T>(Func<T> func) => Task.FromResult(func());
        public Task InvokeAsync(Func<Task> func) => func();
        public Task<R> InvokeAsync<R>(Func<Task<R>> func) => func();
        public void ScheduleInEventQueue(Action action) => action();
    }

    /// <summary>A fresh folder under the system temp path, removed on dispose.</summary>
    internal sealed class TempFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "calsatra-tests-" + Guid.NewGuid().ToString("N"));
        public void Dispose()
        {
            if (Directory.Exists(Path))
                Directory.Delete(Path, true);
        }
    }
}
