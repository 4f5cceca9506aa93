using System;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Timer
{
    public interface IPeriodicTimer
    {
        int CurrentIntervalMs { get; }
        bool IsEnabled { get; }
        void Schedule(int intervalMs, Func<Task> func);
        void Stop();
    }
}
