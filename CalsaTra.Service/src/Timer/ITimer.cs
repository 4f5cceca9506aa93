/*
 * Abstracts a timer that runs an action once after an interval and can be stopped.
 */
using System;

namespace CalsaTra.Service.Timer
{
    public interface ITimer
    {
        void ScheduleOnce(TimeSpan interval, Action action);
        void Stop();
    }
}
