/*
 * Base for a single typed setting stored as one property of SettingsModel in the user settings
 * repository. A subclass supplies that property as an expression and an optional change event.
 * Reads and writes both go through the expression, and a change event is published fire-and-forget
 * only when the value actually changed.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CalsaTra.Domain.Events;
using CalsaTra.Domain.Repository;

namespace CalsaTra.Domain.Settings
{
    public abstract class SettingBase<T> : ISettingBase<T>
    {
        protected readonly IEvents Events;
        private readonly IUserSettingsAndCacheRepository _repository;

        protected SettingBase(IEvents events, IUserSettingsAndCacheRepository repository)
        {
            Events = events;
            _repository = repository;
        }

        /// <summary>
        /// Must be a direct property access such as s =&gt; s.Foo. UpdateModel casts its body to a
        /// MemberExpression and its member to PropertyInfo, so any other shape throws
        /// InvalidCastException.
        /// </summary>
        protected abstract Expression<Func<SettingsModel, T>> PropertyExpression { get; }

        protected abstract Option<SettingChangedEventBase<T>> CreateChangedEvent(T value);

        public Task Overwrite(T newValue)
        {
            // The static Equals handles null on either side and otherwise uses the type's own
            // Equals.
            return Modify(oldValue => (newValue, !Equals(oldValue, newValue)));
        }

        public async Task Modify(Func<T, (T, bool)> modifyFunc)
        {
            var newValue = default(T);
            var hasChanged = false;

            await _repository.Modify<SettingsModel>(s =>
            {
                var sm = s.IfNull(new SettingsModel());
                (newValue, hasChanged) = modifyFunc(GetValueFromModel(sm));

                UpdateModel(sm, newValue);

                // The flag returned to the repository is true when no model was stored yet or the
                // value changed. The event below depends only on hasChanged, which stays false if
                // the callback never runs.
                return (sm, !s.HasValue || hasChanged);
            });

            if (hasChanged)
            {
                NotifySettingChange(newValue);
            }
        }

        protected void NotifySettingChange(T value)
        {
            var settingChangedEvent = CreateChangedEvent(value);

            if (settingChangedEvent.HasValue)
            {
                Events.PublishAndForget(settingChangedEvent.Value);
            }
        }

        protected async Task<SettingsModel> GetSettingsModel()
        {
            return (await _repository.Get<SettingsModel>()).IfNull(new SettingsModel());
        }

        protected T GetValueFromModel(SettingsModel sm)
        {
            // The expression is recompiled on every call.
            return PropertyExpression.Compile()(sm);
        }

        private void UpdateModel(SettingsModel current, T newValue)
        {
            ((System.Reflection.PropertyInfo) ((MemberExpression) PropertyExpression.Body).Member)
                .SetValue(current, newValue, null);
        }
    }
}
