/*
 * Contract for one-shot async scheduling, either after a given interval or after a delay the
 * caller does not pass.
 */
using System;
using System.Threading.Tasks;

namespace CalsaTra.Domain2.Timer
{
    public interface ITimer
    {
        void ScheduleOnce(TimeSpan interval, Func<Task> task);
        void ScheduleWithBigDelay(Func<Task> task);
        void Stop();
    }
}
