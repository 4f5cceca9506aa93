/*
 * Keeps the auto-start setting in the app context repository, stored inverted as an
 * IsAutoStartDisabled model with a nullable disabled flag. The base class works with the external
 * enabled bool and converts through ConvertToInternal and ConvertToExternal. Reading goes through
 * GetValueFromRepository. That method refreshes the locally forced cache and, once per database,
 * runs a migration that rewrites the stored model. UpdateInDb and SetPropertyForcedLocally write
 * the model back and keep the cache in step. Centralized settings can enforce the value through
 * their AutoLaunch section.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.Settings.AutoStart
{
    public class IsAutoStartEnabledSetting : AppContextForceableSettingBase<bool, bool?>, IIsAutoStartEnabledSetting
    {
        private readonly IAutoStartAdapter _autoStartAdapter;
        /// <summary>
        /// Mirror of the stored IsForcedLocally flag, refreshed on every repository read and write,
        /// so IsForcedLocallyCached needs no repository call.
        /// </summary>
        private bool _isForcedLocallyCached;
        /// <summary>
        /// Migration record loaded on the last read; when nothing is stored, a new empty record is
        /// used instead.
        /// </summary>
        private DbMigrations _dbMigrations;

        public IsAutoStartEnabledSetting(IEvents events, IAppContextRepository repository, ILog log) : base(events,
            repository, log)
        {
        }

        protected override bool IsForcedLocallyCached => _isForcedLocallyCached;

        protected override ForceableSettingChangedEvent<bool> GetRemoteSettingChangedEvent(Option<bool> newValue,
            bool isForced,
            bool isFetchedOnline)
        {
            return new AutoStartEnabledChangedEvent(newValue, isForced, isFetchedOnline);
        }

        protected override async Task<bool?> GetValueFromRepository()
        {
            var isAutoStartDisabledModel = await Repository.Get<IsAutoStartDisabled>();
            _isForcedLocallyCached = isAutoStartDisabledModel.HasValue && isAutoStartDisabledModel.Value.IsForcedLocally;

            const string migrationId = "3.7.0_IsAutoStartEnabledSetting";
            var dbMigrationsOpt = await Repository.Get<DbMigrations>();
            _dbMigrations = dbMigrationsOpt.IfNull(new DbMigrations());
            // The migration runs once: its id is added to Completed and saved before the model is
            // rewritten, so later reads find the id and skip this block.
            if (_dbMigrations?.Completed.Contains(migrationId) != true)
            {
                _dbMigrations.Completed.Add(migrationId);
                await Repository.Overwrite(_dbMigrations.ToOption());
                // With no stored model, disabled becomes null when IsFetchedOnline is set and
                // false otherwise. With any stored model it becomes true. The new model leaves
                // IsForcedLocally at false.
                isAutoStartDisabledModel = new IsAutoStartDisabled
                {
                    IsDisabled = !isAutoStartDisabledModel.HasValue
                        ? (IsFetchedOnline ? null : false as bool?)
                        : true
                }.ToOption();
                await Repository.Overwrite(isAutoStartDisabledModel);
            }

            // A missing model reads as null, meaning there is no stored value.
            return isAutoStartDisabledModel.HasValue ? isAutoStartDisabledModel.Value.IsDisabled : null;
        }

        /// <summary>
        /// The stored value is inverted: enabling auto start (true) stores disabled as false.
        /// </summary>
        protected override bool? ConvertToInternal(bool externalValue)
        {
            return !externalValue;
        }

        /// <summary>
        /// Needs a non-null internal value; null makes .Value throw InvalidOperationException.
        /// </summary>
        protected override Task<bool> ConvertToExternal(bool? internalValue)
        {
            return Task.FromResult(!internalValue.Value);
        }

        /// <summary>
        /// A null from the repository becomes None, so an unset value stays distinct from a stored
        /// false.
        /// </summary>
        protected override async Task<Option<bool?>> GetUserValue() => (await GetValueFromRepository()) switch
        {
            var value and not null => value.ToOption(),
            _ => Option<bool?>.None,
        };

        protected override bool IsForcedFromRemoteSettingsEvent(UserCentralizedSettingsChangedEvent e)
        {
            return e.UserCentralizedSettings.AutoLaunch.IsEnforced;
        }

        protected override Task<bool> GetForcedValue(UserCentralizedSettingsChangedEvent e)
        {
            return Task.FromResult(e.UserCentralizedSettings.AutoLaunch.Enabled);
        }

        /// <summary>
        /// The assignment inside the initializer updates the cache with the same flag that is being
        /// written.
        /// </summary>
        protected override async Task<bool> UpdateInDb(bool? newValue, bool isForcedLocally)
        {
            await Repository.Overwrite(new IsAutoStartDisabled
            {
                IsDisabled = newValue,
                IsForcedLocally = (_isForcedLocallyCached = isForcedLocally)
            }.ToOption());
            return true;
        }

        /// <summary>
        /// Only the forced-locally flag changes; IsDisabled is copied from the stored model, or
        /// left null when nothing is stored.
        /// </summary>
        protected override async Task<bool> SetPropertyForcedLocally(bool isForcedLocally)
        {
            var model = (await Repository.Get<IsAutoStartDisabled>()).IfNull(new IsAutoStartDisabled());
            await Repository.Overwrite(new IsAutoStartDisabled
            {
                IsDisabled = model.IsDisabled,
                IsForcedLocally = (_isForcedLocallyCached = isForcedLocally)
            }.ToOption());
            return true;
        }

        public interface IAutoStartAdapter
        {
            void EnableAutoStart();
            void DisableAutoStart();
        }
    }
}
