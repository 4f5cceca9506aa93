/*
 * Base for settings kept in the user settings repository whose value can be forced by centralized
 * remote settings. Handle derives the forced state and the effective value from each remote event.
 * CreateChangedEvent emits a forceable change event, and ActualizeSetting resets the forced state
 * when the value is cleared. The remote forced flag is open to subclasses as IsForcedRemote, and
 * no copy of the value is kept for restoring after the repository is deleted.
 */
#nullable enable
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Exceptions;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.Events;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings
{
    public abstract class ForceableSettingBase<TExternal, TInternal> : UserSettingBase<TExternal, TInternal>,
        IListen<UserCentralizedSettingsChangedEvent>
    {
        private readonly ILog _log;

        private TExternal? _forcedValue;

        /// <summary>
        /// Null means no remote state has been applied yet; subclasses can read it to tell remote
        /// forcing apart from local forcing.
        /// </summary>
        protected bool? IsForcedRemote;
        protected bool IsFetchedOnline;

        protected abstract ForceableSettingChangedEvent<TExternal> GetRemoteSettingChangedEvent(Option<TExternal> newValue, bool isForced, bool isFetchedOnline);

        protected abstract bool IsForcedFromRemoteSettingsEvent(UserCentralizedSettingsChangedEvent e);

        protected abstract Task<TExternal> GetForcedValue(UserCentralizedSettingsChangedEvent e);

        protected abstract Task<Option<TInternal>> GetUserValue();

        protected ForceableSettingBase(IEvents events, IUserSettingsAndCacheRepository repository, ILog log) : base(events, repository)
        {
            _log = log;
        }

        public async Task Handle(UserCentralizedSettingsChangedEvent e)
        {
            var isForcedNew = IsForcedFromRemoteSettingsEvent(e);
            var forcedValue = await GetForcedValue(e);

            // Compares with the last applied remote state; for example, two events that both force
            // the value 10 lead to a single notification.
            if (IsForcedRemote == isForcedNew &&
                object.Equals(_forcedValue, forcedValue))
            {
                return;
            }

            IsFetchedOnline = e.IsFetchedOnline;
            IsForcedRemote = isForcedNew;
            _forcedValue = forcedValue;
            // A forced remote value overrides the user's stored value. Otherwise the stored value
            // is used, and the remote value is the fallback only when nothing is stored.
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
                // Reset so that later local changes are not reported as fetched online.
                IsFetchedOnline = false;
            }
        }

        protected sealed override Option<SettingChangedEventBase<TExternal>> CreateChangedEvent(Option<TExternal> value, bool isForcedLocally)
        {
            if (!value.HasValue)
            {
                return GetRemoteSettingChangedEvent(Option<TExternal>.None, false, false);
            }

            // When no remote state is known and the change is not forced locally, no event is
            // raised.
            return IsForcedRemote.HasValue || isForcedLocally
                       ? GetRemoteSettingChangedEvent(
                           IsForcedRemote == true ? _forcedValue : value,
                           IsForcedRemote == true || isForcedLocally,
                           IsFetchedOnline)
                       : Option<SettingChangedEventBase<TExternal>>.None;
        }

        protected override void ActualizeSetting(SettingChangedEventBase<TExternal> e)
        {
            if (!e.NewValue.HasValue)
            {
                // Cleared so that a following remote event is applied even if it repeats the
                // earlier forced state.
                IsForcedRemote = null;
                _forcedValue = default;
            }

            base.ActualizeSetting(e);
        }
    }

    public abstract class ForceableSettingBase<T> : ForceableSettingBase<T, T?> where T : struct
    {
        protected ForceableSettingBase(IEvents events, IUserSettingsAndCacheRepository repository, ILog log) : base(events, repository, log)
        {
        }

        protected sealed override T? ConvertToInternal(T externalValue) => externalValue;
        protected sealed override Task<T> ConvertToExternal(T? internalValue) => Task.FromResult(internalValue!.Value);
        /// <summary>
        /// A null in the repository means there is no user value.
        /// </summary>
        protected sealed override async Task<Option<T?>> GetUserValue() =>
            (await GetValueFromRepository()) switch {
                var value and not null => value.ToOption(),
                _ => Option<T?>.None,
            };
    }
}
