/*
 * Main-thread dispatch: InvokeAsync returns the func's task wrapped in Option, and
 * ScheduleInEventQueue queues an action.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace CalsaTra.Domain.MainThread
{
    public interface IMainThread
    {
        Option<Task<T>> InvokeAsync<T>(Func<T> func);
        
        void ScheduleInEventQueue(Action action);
    }
}
