/*
 * Defines a timer that runs an action once after a delay, or stops.
 */
using System;

namespace CalsaTra.Service.Domain.Timer
{
    public interface ITimer
    {
        void ScheduleOnce(TimeSpan interval, Action action);
        void Stop();
    }
}
