/*
 * Turns setting-changed events into SettingChanged notifications that fire only when the value
 * really changes. Handle maps each new value through ExtractEquatableValue and compares it with
 * the value stored by the previous call. It then reports the new value, or None when the value
 * disappears.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Settings;
using CalsaTra.Domain.Settings.Tracking;
using DalnoTro.Utils;

namespace CalsaTra.Infrastructure.SettingsTracking
{
    public abstract class SettingChangedTrackerBaseWithIListenEvent<T> : IListen<T>
        where T : class, ISettingChangedEvent
    {
        public abstract Task Handle(T e);
    }

    public abstract class SettingChangedTrackerBase<T, R> : SettingChangedTrackerBaseWithIListenEvent<T>, ISettingChangedTracker
        where T : SettingChangedEventBase<R>
    {
        private object? _previousValue;
        private bool _hasPreviousValue;

        public abstract string SettingIdentifier { get; }
        public event EventHandler<SettingChangedTrackingEventArgs>? SettingChanged;

        public override Task Handle(T e) => SyncTask.Run(() =>
        {
            // A vanished value reports None once, and further missing values, or one arriving
            // before any value was seen, are dropped.
            if (!e.NewValue.HasValue)
            {
                if (!_hasPreviousValue)
                {
                    return;
                }

                _hasPreviousValue = false;
                _previousValue = null;
                SettingChanged?.Invoke(this, new SettingChangedTrackingEventArgs(Option<PotentiallySendableSettingChangedTrackingInfo>.None));
                return;
            }

            var newValue = ExtractEquatableValue(e.NewValue.Value!);
            // The first value is always reported, and later ones only when they differ, so true,
            // true, false raises the event twice.
            if (_hasPreviousValue && Equals(_previousValue, newValue))
            {
                return;
            }

            _hasPreviousValue = true;
            _previousValue = newValue;

            // The sendable flag is false only when the event implements
            // IForceableSettingChangedEvent and IsForced is set.
            SettingChanged?.Invoke(this, new SettingChangedTrackingEventArgs(
                new PotentiallySendableSettingChangedTrackingInfo(
                    new SettingChangedTrackingInfo(newValue, SettingIdentifier),
                    !(e is IForceableSettingChangedEvent) || !e.IsForced)));
        });

        /// <summary>
        /// Override this to compare and report a derived value instead of the raw setting value.
        /// </summary>
        protected virtual object ExtractEquatableValue(R value) => value!;
    }
}
