/*
 * Base for settings kept in the app-context repository whose value can be forced by centralized
 * remote settings. Handle recomputes the forced state from each
 * UserCentralizedSettingsChangedEvent and passes the effective value to ActualizeAndNotify.
 * CreateChangedEvent turns that value into a forceable change event that carries the forced and
 * online flags. ActualizeSetting records the last value so the repository-deletion handler can
 * write it back. The struct variant stores a nullable T internally, where null means there is no
 * user value.
 */
#nullable enable
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Exceptions;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.Events;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Settings
{
    public abstract class AppContextForceableSettingBase<TExternal, TInternal> : SettingBase<TExternal, TInternal>,
        IListen<UserCentralizedSettingsChangedEvent>
    {
        private readonly ILog _log;

        /// <summary>
        /// Null until the first remote event is applied, or after the setting is cleared; while it
        /// is null, values not forced locally produce no change event.
        /// </summary>
        private bool? _isForced;
        private TExternal? _forcedValue;

        private Option<TExternal> _lastValue;

        protected readonly IAppContextRepository Repository;
        protected bool IsFetchedOnline;

        protected abstract ForceableSettingChangedEvent<TExternal> GetRemoteSettingChangedEvent(Option<TExternal> newValue, bool isForced, bool isFetchedOnline);

        protected abstract bool IsForcedFromRemoteSettingsEvent(UserCentralizedSettingsChangedEvent e);

        protected abstract Task<TExternal> GetForcedValue(UserCentralizedSettingsChangedEvent e);

        protected abstract Task<Option<TInternal>> GetUserValue();

        protected AppContextForceableSettingBase(IEvents events, IAppContextRepository repository, ILog log) : base(events)
        {
            Repository = repository;
            _log = log;

            // Restores the last effective value after the repository is wiped, without marking it
            // as forced.
            Repository.RepositoryDeleted += (_, _) => {
                if (_lastValue.HasValue)
                {
                    UpdateInDb(ConvertToInternal(_lastValue.Value), false);
                }
            };
        }
        
        public async Task Handle(UserCentralizedSettingsChangedEvent e)
        {
            var isForcedNew = IsForcedFromRemoteSettingsEvent(e);
            var forcedValue = await GetForcedValue(e);

            // An event with the same forced flag and value as the last applied one is ignored, so
            // repeated remote syncs do not notify again.
            if (_isForced == isForcedNew &&
                object.Equals(_forcedValue, forcedValue))
            {
                return;
            }

            IsFetchedOnline = e.IsFetchedOnline;
            _isForced = isForcedNew;
            _forcedValue = forcedValue;
            // When the value is not forced, the stored user value wins and the remote value is
            // only a default. For example, with a remote value of 3, a stored 7 gives 7, and no
            // stored value gives 3.
            try
            {
                // problem with compiler? when type is variable parameter TExternal is implicitly bubbled
                //                                                       compiler fails with one being Option<TExternal> and other one being of type TExternal
                var result = isForcedNew
                                 ? forcedValue
                                 : await GetUserValue() switch
                                 {
                                     {HasValue: true, Value: var value} => await ConvertToExternal(value),
                                     _ => forcedValue
                                 };
                ActualizeAndNotify(result, false);
            }
            catch (DomainOperationCanceledException)
            {
                _log.Warn("ConvertToExternal was canceled. Suppressing exception to not throw from event");
            }
            finally
            {
                // Reset so that IsFetchedOnline is true only while this event is being turned into
                // a change event.
                IsFetchedOnline = false;
            }
        }

        protected sealed override Option<SettingChangedEventBase<TExternal>> CreateChangedEvent(Option<TExternal> value, bool isForcedLocally)
        {
            if (!value.HasValue)
            {
                return GetRemoteSettingChangedEvent(Option<TExternal>.None, false, false);
            }

            // Example: remote forced with value 2 and an incoming value of 5 gives an event with 2
            // and isForced true. Remote known but not forced gives 5, with isForced equal to
            // isForcedLocally.
            return _isForced.HasValue || isForcedLocally
                       ? GetRemoteSettingChangedEvent(
                           _isForced == true ? _forcedValue : value,
                           _isForced == true || isForcedLocally,
                           IsFetchedOnline)
                       : Option<SettingChangedEventBase<TExternal>>.None;
        }

        protected override void ActualizeSetting(SettingChangedEventBase<TExternal> e)
        {
            if (!e.NewValue.HasValue)
            {
                // Clearing the forced state makes the next remote event differ from it, so the
                // equality check in Handle does not skip that event.
                _isForced = null;
                _forcedValue = default;
            }

            _lastValue = e.NewValue;

            base.ActualizeSetting(e);
        }
    }

    public abstract class AppContextForceableSettingBase<T> : AppContextForceableSettingBase<T, T?> where T: struct
    {
        protected AppContextForceableSettingBase(IEvents events, IAppContextRepository repository, ILog log) : base(events, repository, log)
        {
        }

        protected sealed override T? ConvertToInternal(T externalValue) => externalValue;
        protected sealed override Task<T> ConvertToExternal(T? internalValue) => Task.FromResult(internalValue!.Value);
        
        /// <summary>
        /// A null in the repository maps to None, so Handle falls back to the remote value.
        /// </summary>
        protected sealed override async Task<Option<T?>> GetUserValue() => (await GetValueFromRepository()) switch
        {
            var value and not null => value.ToOption(),
            _ => Option<T?>.None,
        };
    }

    /// <summary>
    /// Carries the setting and the domain exception for a setting update that failed without user
    /// involvement.
    /// </summary>
    public class FailedToActualizeSettingWithoutUserInteractionEvent
    {
        public FailedToActualizeSettingWithoutUserInteractionEvent(ISettingBase sender, DomainException exception)
        {
            Sender = sender;
            Exception = exception;
        }
        
        public ISettingBase Sender { get; }
        public DomainException Exception { get; }
    }
}
