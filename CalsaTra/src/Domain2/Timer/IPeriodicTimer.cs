/*
 * Contract for a timer that repeats an async action, with IsEnabled and CurrentInterval exposing
 * its state.
 */
using System;
using System.Threading.Tasks;

namespace CalsaTra.Domain2.Timer
{
    public interface IPeriodicTimer
    {
        bool IsEnabled { get; }
        TimeSpan CurrentInterval { get; }

        void Schedule(TimeSpan interval, Func<Task> action);
        void Stop();
    }
}
