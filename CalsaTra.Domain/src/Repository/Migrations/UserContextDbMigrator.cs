/*
 * Runs each registered per-user migration, in Timestamp order, against every user that has stored
 * settings, and records completion once per migration in the app-context store. A migration
 * already marked there is skipped entirely. Otherwise each user is migrated under
 * _repository.SetUser. Per-user failures are logged and swallowed, so the remaining users still
 * run and the migration is still marked complete. The protected virtual members wrap each storage
 * access so they can be overridden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Repository;
using CalsaTra.Domain.Settings;

namespace CalsaTra.Domain.Repository.Migrations
{
    public class UserContextDbMigrator : IDbMigrator
    {
        private readonly IUserSettingsAndCacheRepository _repository;
        private readonly IAppContextRepository _appContextRepository;
        private readonly IIdRepository _idRepository;
        private readonly IEnumerable<IUserContextDbMigration> _migrations;
        private readonly ILog _log;

        public UserContextDbMigrator(IUserSettingsAndCacheRepository repository,
            IAppContextRepository appContextRepository,
            IIdRepository idRepository,
            IEnumerable<IUserContextDbMigration> migrations,
            ILog log)
        {
            // OrderBy is lazy, so the sort is applied each time _migrations is enumerated.
            _migrations = migrations.OrderBy(x => x.Timestamp);
            _log = log;
            _repository = repository;
            _appContextRepository = appContextRepository;
            _idRepository = idRepository;
        }

        public async Task ApplyMigrations()
        {
            // User ids are read once, before any migration runs.
            var userIds = await GetIds() ?? new List<string>();

            foreach (var migration in _migrations)
            {
                if (await IsCompleted(migration.Id)) continue;

                foreach (var userId in userIds)
                {
                    await MigrateUser(migration, userId);
                }

                // Resets the user context so the repository is not left pointing at the last
                // migrated user.
                _repository.SetUser(null);
                await MarkCompleted(migration.Id);
            }
        }

        private async Task MigrateUser(IUserContextDbMigration migration, string userId)
        {
            try
            {
                _repository.SetUser(userId);

                // A migration listed in the user's own DbMigrations record is skipped for that
                // user only.
                if (await WasCompletedBeforeFlagMovedToAppContext(migration.Id))
                    return;

                await Migrate(migration);
            }
            catch (Exception ex)
            {
                // The log names the migration but not the user.
                _log.Error($"Failed to execute migration {migration.Id} for one of the users", ex);
            }
        }

        private async Task<bool> WasCompletedBeforeFlagMovedToAppContext(string migrationId)
        {
            return (await GetUserDbMigrations()).IfNull(new DbMigrations()).Completed?.Contains(migrationId) ?? false;
        }

        protected virtual Task<List<string>> GetIds() => _idRepository.GetIds<SettingsModel>();

        protected virtual Task Migrate(IUserContextDbMigration migration) => migration.Migrate(_repository);

        protected virtual Task<Option<DbMigrations>> GetUserDbMigrations() => _repository.Get<DbMigrations>();

        protected virtual Task<Option<DbMigrations>> GetDbMigrations() => _appContextRepository.Get<DbMigrations>();

        protected virtual async Task<bool> IsCompleted(string migrationId)
        {
            return (await GetDbMigrations()).IfNull(new DbMigrations()).Completed?.Contains(migrationId) ?? false;
        }

        protected virtual Task MarkCompleted(string migrationId) =>
            _appContextRepository.Modify<DbMigrations>(current => ModifyFunc(current, migrationId));

        /// <summary>
        /// Returns false when the id is already listed, so Modify can skip the write. A missing
        /// record or list is created first.
        /// </summary>
        protected virtual (Option<DbMigrations>, bool) ModifyFunc(Option<DbMigrations> current, string migrationId)
        {
            var db = current.IfNull(new DbMigrations());

            db.Completed ??= new List<string>();
            if (db.Completed.Contains(migrationId)) return (db, false);

            db.Completed.Add(migrationId);
            return (db, true);
        }
    }
}
