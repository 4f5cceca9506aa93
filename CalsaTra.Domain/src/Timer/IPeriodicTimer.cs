using System;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Timer
{
    /// <summary>
    /// Runs a function at a fixed interval until stopped.
    /// </summary>
    public interface IPeriodicTimer
    {
        bool IsEnabled { get; }
        void Schedule(int intervalMs, Func<Task> func);
        void Stop();
    }
}
