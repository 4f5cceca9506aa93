/*
 * Defines the auto-start setting change event and a listener that applies it through an adapter. A
 * true value enables auto-start, false disables it, and an empty value does nothing.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;

namespace CalsaTra.Domain2.Settings.AutoStart;

public class AutoStartEnabledChangedEvent : ForceableSettingChangedEvent<bool>
{
    public AutoStartEnabledChangedEvent(Option<bool> newValue, bool isForced) : base(newValue, isForced) { }
}

public class AutoStartSettingActualizer : IListen<AutoStartEnabledChangedEvent>
{
    private readonly IAutoStartAdapter _autoStartAdapter;

    public AutoStartSettingActualizer(IAutoStartAdapter autoStartAdapter)
    {
        _autoStartAdapter = autoStartAdapter;
    }
        
    public Task Handle(AutoStartEnabledChangedEvent e)
    {
        return SyncTask.Run(() =>
        {
            if (!e.NewValue.HasValue) return;

            if (e.NewValue.Value)
            {
                _autoStartAdapter.EnableAutoStart();
            }
            else
            {
                _autoStartAdapter.DisableAutoStart();
            }
        });
    }

    /// <summary>
    /// Nested interface the actualizer depends on; Handle calls exactly one of its two methods for
    /// each event that carries a value.
    /// </summary>
    public interface IAutoStartAdapter
    {
        void EnableAutoStart();
        void DisableAutoStart();
    }
}
