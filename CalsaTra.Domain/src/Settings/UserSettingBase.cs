/*
 * Implements SettingBase storage against a single SettingsModel in the user settings repository. A
 * subclass names its model property through PropertyExpression; reflection on it reads and writes
 * the value, and its name is what SettingsModel.ForcedLocally lists to mark the setting as forced
 * locally. The forced flag is cached in _isForcedLocally, which GetValueFromRepository fills and
 * SetPropertyForcedLocally updates. Modify offers a read-modify-write path that publishes only on
 * change, and logout publishes an empty value.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.Events;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings
{
    public abstract class UserSettingBase<TExternal, TInternal> : SettingBase<TExternal, TInternal>,
        IListen<UserLoggedOutEvent>
    {
        readonly IUserSettingsAndCacheRepository _repository;

        /// <summary>
        /// Cached copy of whether this property is listed in ForcedLocally; it holds false until
        /// the repository has been read or the flag set.
        /// </summary>
        bool _isForcedLocally;

        /// <summary>
        /// Must be a plain property access such as sm =&gt; sm.IsKillSwitchEnabled, because the
        /// reflection helpers cast its body to MemberExpression.
        /// </summary>
        protected abstract Expression<Func<SettingsModel, TInternal>> PropertyExpression { get; }

        protected UserSettingBase(IEvents events, IUserSettingsAndCacheRepository repository) : base(events)
        {
            _repository = repository;
        }

        public virtual Task Handle(UserLoggedOutEvent _)
        {
            // Publishes an empty value without rethrowing, so listeners drop the user's value
            // while storage stays as it is.
            return SyncTask.Run(() => ActualizeAndNotify(Option<TExternal>.None, false));
        }

        protected override bool IsForcedLocallyCached => _isForcedLocally;

        /// <summary>
        /// The non-short-circuit | runs both writes every time and returns true if either one
        /// changed something; for example, an unchanged flag (false) and a changed value (true)
        /// give true.
        /// </summary>
        protected override async Task<bool> UpdateInDb(TInternal newValue, bool isForcedLocally = false) =>
            await SetPropertyForcedLocally(isForcedLocally) |
            await _repository.UpsertProperty(PropertyExpression, newValue);

        /// <summary>
        /// modifyFunc gets the current stored value and returns the new value plus whether it
        /// changed, all within one repository Modify call.
        /// </summary>
        protected async Task Modify(Func<TInternal, (TInternal, bool)> modifyFunc, bool isForcedLocally = false)
        {
            if (IsForcedLocallyCached && !isForcedLocally)
            {
                return;
            }

            var hasChanged = false;
            var newValue = default(TInternal);
            await _repository.Modify<SettingsModel>(s =>
            {
                // When no model is stored yet, a fresh one with default values is used, and the
                // false-or-changed flag below is then true.
                var sm = s.IfNull(new SettingsModel());
                (newValue, hasChanged) = modifyFunc(GetPropertyValue(sm));

                SetPropertyValue(sm, newValue);
                // The change result returned with the model is true when no model existed or
                // modifyFunc reported a change, but only modifyFunc's result decides publishing.
                return (sm, !s.HasValue || hasChanged);
            });

            // The flag is written only when it differs from the cached value, and its change alone
            // also triggers publishing.
            if (isForcedLocally != _isForcedLocally)
            {
                hasChanged |= await SetPropertyForcedLocally(isForcedLocally);
            }

            if (hasChanged)
            {
                var externalNewValue = await ConvertToExternal(newValue);
                ActualizeAndNotify(externalNewValue, true);
            }
        }

        protected override async Task<TInternal> GetValueFromRepository()
        {
            // With no stored model, a default model supplies the value and the forced flag is
            // false.
            var settings = (await _repository.Get<SettingsModel>()).IfNull(new SettingsModel());
            // Fills the forced-flag cache as a side effect, which IsForcedLocallyCached depends
            // on.
            _isForcedLocally = settings.ForcedLocally?.Contains(GetPropertyName()) ?? false;
            return GetPropertyValue(settings);
        }

        protected override Task<bool> SetPropertyForcedLocally(bool isForcedLocally)
        {
            return _repository.Modify<SettingsModel>(s =>
            {
                var sm = s.IfNull(new SettingsModel());

                var propertyName = GetPropertyName();
                // A null name, when the expression body is not a member access, leaves storage
                // unchanged and reports no change.
                if (propertyName is null)
                {
                    return (sm, false);
                }

                // Returns without writing when membership already matches the wanted state, so
                // repeated calls report no change.
                if ((sm.ForcedLocally?.Contains(propertyName) ?? false) == isForcedLocally)
                {
                    return (sm, false);
                }

                sm.ForcedLocally ??= new();

                if (isForcedLocally)
                {
                    sm.ForcedLocally.Add(propertyName);
                }
                else
                {
                    sm.ForcedLocally.Remove(propertyName);
                }

                // The cache changes only here, inside the repository callback, after the list has
                // been changed.
                _isForcedLocally = isForcedLocally;
                return (sm, true);
            });
        }

        /// <summary>
        /// Throws InvalidCastException when PropertyExpression is not a plain property access,
        /// unlike GetPropertyName, which returns null.
        /// </summary>
        private TInternal GetPropertyValue(SettingsModel sm)
        {
            return (TInternal) ((System.Reflection.PropertyInfo) ((MemberExpression) PropertyExpression.Body).Member)
                .GetValue(sm);
        }

        private void SetPropertyValue(SettingsModel current, TInternal newValue)
        {
            ((System.Reflection.PropertyInfo) ((MemberExpression) PropertyExpression.Body).Member)
                .SetValue(current, newValue);
        }

        private string? GetPropertyName()
        {
            var memberExpression = PropertyExpression.Body as MemberExpression;
            if (memberExpression is null)
            {
                return null;
            }

            return ((System.Reflection.PropertyInfo) memberExpression.Member).Name;
        }
    }
}
