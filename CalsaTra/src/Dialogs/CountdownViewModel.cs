/*
 * A dialog view model that counts down to an end time fixed once at construction as the current
 * time plus the initial duration. Activation schedules a one-second periodic tick, but only while
 * time remains. Each tick raises a change notification for TimeLeft. Once TimeLeft is null, the
 * tick switches the title to the final message and stops the timer. Deactivation also stops the
 * timer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Domain2.Timer;
using CalsaTra.General;
using DalnoTro.Utils;

namespace CalsaTra.Dialogs;

public class CountdownViewModel : Screen, IOverrideToString
{
    private readonly TimeSpan _initialTimeLeft;
    private readonly string _finalMessage;
    private readonly IDateTime _dateTime;
    private readonly IPeriodicTimer _periodicTimer;
    private readonly DateTime _endTime;
    private string _title;

    public CountdownViewModel(
        TimeSpan initialTimeLeft,
        string title,
        string finalMessage,
        IDateTime dateTime,
        IPeriodicTimer periodicTimer)
    {
        _initialTimeLeft = initialTimeLeft;
        Title = title;
        _finalMessage = finalMessage;
        _dateTime = dateTime;
        _periodicTimer = periodicTimer;
        _endTime = dateTime.Now.Add(initialTimeLeft);
    }

    /// <summary>
    /// Returns null rather than zero once the end time is reached: ending at 10:00:05 and reading
    /// at 10:00:05 gives null. The clock is read twice, so the compared and subtracted times can
    /// differ slightly.
    /// </summary>
    public TimeSpan? TimeLeft => _endTime > _dateTime.Now ? _endTime - _dateTime.Now : null;

    public string Title
    {
        get => _title;
        protected set => Set(ref _title, value);
    }

    public override string ToString()
    {
        return $"{{ TimeLeft: {TimeLeft}; InitialTimeLeft: {_initialTimeLeft} }}";
    }

    protected override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        if (TimeLeft != null)
        {
            _periodicTimer.Schedule(TimeSpan.FromSeconds(1), OnPeriodicTimerTick);
        }

        await base.OnActivateAsync(cancellationToken);
    }

    protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
    {
        _periodicTimer.Stop();
        await base.OnDeactivateAsync(close, cancellationToken);
    }

    private Task OnPeriodicTimerTick()
    {
        return SyncTask.Run(() =>
        {
            NotifyOfPropertyChange(nameof(TimeLeft));
            if (TimeLeft == null)
            {
                Title = _finalMessage;
                _periodicTimer.Stop();
            }
        });
    }
}
