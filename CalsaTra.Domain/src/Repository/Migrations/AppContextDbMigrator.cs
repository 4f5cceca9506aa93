/*
 * Runs app-wide migrations in Timestamp order and skips any whose Id is already in the stored
 * DbMigrations record. After a migration succeeds, its Id is appended to that record. A migration
 * that throws is logged and not marked, so it is retried on the next ApplyMigrations call. The
 * loop then goes on to the later migrations.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using DalnoTro.Utils;

using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.Domain.Repository.Migrations
{
    public class AppContextDbMigrator : IDbMigrator
    {
        private readonly IAppContextRepository _repository;
        private readonly IEnumerable<IAppContextDbMigration> _migrations;
        private readonly ILog _log;

        public AppContextDbMigrator(
            IAppContextRepository repository,
            IEnumerable<IAppContextDbMigration> migrations,
            ILog log)
        {
            // OrderBy is deferred, so the sort runs on each enumeration; it is stable, so equal
            // timestamps keep their injected order.
            _migrations = migrations.OrderBy(x => x.Timestamp);
            _log = log;
            _repository = repository;
        }

        public async Task ApplyMigrations()
        {
            foreach (var migration in _migrations)
            {
                try
                {
                    // Reads the record from the repository again for each migration instead of
                    // caching it.
                    if (await IsCompleted(migration.Id))
                    {
                        continue;
                    }

                    await Migrate(migration);
                    // Marking only after Migrate returns means a migration that throws partway is
                    // rerun from its start next time.
                    await MarkCompleted(migration.Id);
                }
                catch (Exception e)
                {
                    _log.Error("Failed to execute migration " + migration.Id, e);
                }
            }
        }

        protected virtual Task Migrate(IAppContextDbMigration migration) => migration.Migrate(_repository);

        protected virtual async Task<bool> IsCompleted(string migrationId)
        {
            var completedMigration = await _repository.Get<DbMigrations>();

            // No stored record, or a null list, counts as not completed.
            return completedMigration.IfNull(new DbMigrations()).Completed?.Contains(migrationId) ?? false;
        }

        protected virtual Task MarkCompleted(string migrationId) =>
            _repository.Modify<DbMigrations>(current => ModifyFunc(current, migrationId));

        /// <summary>
        /// Reports no update when the Id is already present. For example, Completed ["a"] with id
        /// "a" gives (unchanged, false), and id "b" gives (["a","b"], true).
        /// </summary>
        protected virtual (Option<DbMigrations> migration, bool updated) ModifyFunc(
            Option<DbMigrations> current, string migrationId)
        {
            var dbMigrations = current.IfNull(new DbMigrations());
            // A stored record can hold a null list, so it is replaced before Add.
            dbMigrations.Completed = dbMigrations.Completed ?? new List<string>();

            if (dbMigrations.Completed.Contains(migrationId))
            {
                return (dbMigrations, false);
            }

            dbMigrations.Completed.Add(migrationId);
            return (dbMigrations, true);
        }
    }
}
