using System;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Timer
{
    /// <summary>
    /// A one-shot timer; scheduling again replaces what was scheduled before.
    /// </summary>
    public interface ITimer
    {
        void ScheduleOnce(TimeSpan interval, Func<Task> task);
        void ScheduleOnce(TimeSpan interval, Action action);
        /// <summary>
        /// No interval parameter: the implementation picks the delay.
        /// </summary>
        void ScheduleWithBigDelay(Func<Task> task);
        void Stop();
    }
}
