/*
 * Brings the service up in a fixed order and takes it down in two groups. Start launches the
 * managed-lifecycle components together, runs each database migrator in turn, starts the inits
 * that may finish later, awaits the inits flagged as required, and then calls the single starter.
 * Stop runs every shutdown action concurrently before stopping the components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Boot;
using CalsaTra.Domain.Repository.Migrations;
using DalnoTro.Utils;

namespace CalsaTra.Service
{
    public class App
    {
        private readonly IEnumerable<IManagedLifecycle> _requireManageLifecycle;
        private readonly IEnumerable<IDbMigrator> _dbMigrators;
        private readonly IEnumerable<IInitAsync> _requireInit;
        private readonly IStart _starter;
        private readonly IEnumerable<IActOnShutDown> _actOnShutDown;
        private readonly ILog _log;

        public App(IEnumerable<IManagedLifecycle> requireManageLifecycle, IEnumerable<IDbMigrator> dbMigrators, IEnumerable<IInitAsync> requireInit, IStart starter, IEnumerable<IActOnShutDown> actOnShutDown, ILog log)
        {
            _requireManageLifecycle = requireManageLifecycle;
            _dbMigrators = dbMigrators;
            _requireInit = requireInit;
            _starter = starter;
            _actOnShutDown = actOnShutDown;
            _log = log;
        }

        public async Task Start()
        {
            // The components start concurrently; if any StartAsync faults, the exception surfaces
            // here and no migration runs.
            await Task.WhenAll(_requireManageLifecycle.Select(ml => ml.StartAsync(CancellationToken.None)));
            // Each migrator finishes before the next one begins, in enumeration order.
            foreach (var dbMigrator in _dbMigrators)
            {
                await dbMigrator.ApplyMigrations();
            }

            // The tasks these Init calls return are not awaited within Start, so startup continues
            // while they run.
            _requireInit
                .Where(ri => !ri.InitMustBeAwaitedBeforeAppStart)
                .Apply(ri => ri.Init());

            await Task.WhenAll(_requireInit
                .Where(ri => ri.InitMustBeAwaitedBeforeAppStart)
                .Select(ri => ri.Init()));

            // Reached only after every required init has completed.
            await _starter.Start();
        }

        public async Task Stop()
        {
            // Shutdown actions all finish before any component is asked to stop.
            await Task.WhenAll(_actOnShutDown.Select(x => x.Act()));
            // StopAsync tasks run concurrently and are awaited, so Stop returns once all components
            // have finished stopping.
            await Task.WhenAll(_requireManageLifecycle.Select(ml => ml.StopAsync(CancellationToken.None)));
        }
    }
}
