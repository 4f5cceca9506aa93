/*
 * Builds the service's Autofac container from its modules and Program's OS user registrations,
 * with the database and log placed in a throwaway temporary folder. Tests can replace
 * registrations after the program's own ones. The tests check that every typed registration
 * resolves and that start waits for the app's migration data before finishing and stopping. They
 * also check the first-user-login event, that daily threat protection statistics marked as
 * reported stay reported, and that an organisation turning updates off stops update checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using Autofac.Core;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Boot;
using CalsaTra.Common.Infra.Boot.Modules;
using CalsaTra.Common.Infra.BugReports;
using CalsaTra.Common.Infra.Log;
using CalsaTra.Common.Infra.Repository;
using CalsaTra.Service.Boot;
using CalsaTra.Service.Domain.OsUsers;
using CalsaTra.ServiceContracts.DbMigrationToService;
using BrareVan.Communication.Pipes;
using BrareVan.Communication.Pipes.Client;
using BrareVan.Communication.Pipes.Encryption;
using BrareVan.Communication.Pipes.PubSub;
using Microsoft.Extensions.Logging.Abstractions;
using NSubstitute;

namespace CalsaTra.Service.Tests
{
    /// <summary>
    /// The service's container as Program builds it, with its database and log in a temporary folder.
    /// </summary>
    public sealed class ServiceContainer : IDisposable
    {
        /// <summary>
        /// A new folder for each container, so database and log files never mix between tests.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "CalsaTra.Service.Tests-" + Guid.NewGuid().ToString("N"));

        static ServiceContainer()
        {
            // An InvalidOperationException from Init is ignored. Any other exception fails type
            // initialization, and with it every test that builds a container.
            try { BugSnag.Init("WindowsService"); } catch (InvalidOperationException) { }
        }

        /// <param name="replace">Registrations that replace the program's own, made last.</param>
        public ServiceContainer(Action<ContainerBuilder> replace = null)
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new EventAggregationAutoSubscriptionModule()).RegisterModule(new LogWireModule()).RegisterModule(new DomainModule(false)).RegisterModule(new InfrastructureModule()).RegisterModule(new ServiceModule());
            // Calls Program's private static registration method through reflection. If it is
            // renamed or made non-static, GetMethod returns null and the null-forgiving call
            // throws.
            typeof(Program).GetMethod("RegisterOsUsersInterfaces", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new object[] { builder });
            // The database file goes into the test folder, opened with the password given here.
            builder.RegisterInstance(new LiteDbRepository.Options(Path.Combine(_folder, "service_db"), "password"));
            builder.RegisterInstance(new SerilogInstanceProvider.Options(Path.Combine(_folder, "slog"), null, null));
            // These registrations are made last. For a single resolve, Autofac uses the most
            // recent registration of a service, so they override the program's.
            replace?.Invoke(builder);
            Container = builder.Build();
        }

        public IContainer Container { get; }

        public void Dispose()
        {
            Container.Dispose();
            // An IOException, such as one from a file that is still in use, is ignored and leaves
            // the folder behind.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }

    public class ServiceStartTests
    {
        [Fact]
        public void EveryRegisteredServiceResolves()
        {
            using var service = new ServiceContainer();
            var c = service.Container;

            // Keyed and named services are not TypedService instances, so OfType drops them. Only
            // plain typed registrations are resolved.
            var services = c.ComponentRegistry.Registrations.SelectMany(r => r.Services).OfType<TypedService>().ToList();
            foreach (var typedService in services)
            {
                // Resolving each service builds it and its dependencies, so a missing registration
                // or a constructor that throws fails here.
                Assert.NotNull(c.ResolveService(typedService));
            }

            Assert.Contains(services, s => s.ServiceType == typeof(App));
            Assert.NotEmpty(c.Resolve<IEnumerable<IListen>>());
        }

        [Fact]
        public async Task FirstStartWaitsForTheAppsDataThenRunsToTheEndAndStops()
        {
            using var service = new ServiceContainer();
            var c = service.Container;
            // Resolves these components ahead of App so that they already exist when it starts.
            c.Resolve<IEnumerable<INeedToBeResolved>>();
            c.Resolve<IEnumerable<IListen>>();
            var app = c.Resolve<App>();

            var start = app.Start();
            // Start must still be running after two seconds, because it waits for the app's data.
            Assert.NotSame(start, await Task.WhenAny(start, Task.Delay(TimeSpan.FromSeconds(2))));

            // The app answers the service's StartDbMigration with what it stored: here nothing.
            var pool = new ClientStreamPool(new KeyStorage(), NullLoggerFactory.Instance);
            // The app end calls the service by this fixed pipe name and answers with an empty
            // migration DTO.
            var appEndpoint = new PipeEndpoint(new[] { new PipePublicName("CalsaTraService") }, pool, NullLoggerFactory.Instance);
            await appEndpoint.Query<DbMigrateSerializedDto, DalnoTro.Utils.Void>(new DbMigrateSerializedDto(), new QueryOptions(TimeSpan.FromSeconds(30)), default);

            // Once the app has answered, start must finish within a minute. Stop is then given the
            // same limit.
            Assert.Same(start, await Task.WhenAny(start, Task.Delay(TimeSpan.FromMinutes(1))));
            await start;
            var stop = app.Stop();
            Assert.Same(stop, await Task.WhenAny(stop, Task.Delay(TimeSpan.FromMinutes(1))));
            await stop;
        }

        [Fact]
        public async Task OsUsersLoginTellsWhenTheFirstUserLogsIn()
        {
            using var service = new ServiceContainer();
            var osUsersLogin = service.Container.Resolve<IOsUsersLogin>();
            var firstUserLoggedIn = false;
            osUsersLogin.FirstUserLoggedIn += (_, _) => firstUserLoggedIn = true;

            // Only the lifecycle that is the main thread is started, and that happens before Init.
            // Single throws if there are no matching lifecycles or more than one.
            await service.Container.Resolve<IEnumerable<IManagedLifecycle>>().Single(l => l is IMainThread).StartAsync(default);
            await osUsersLogin.Init();

            Assert.True(firstUserLoggedIn);
        }

        [Fact]
        public async Task OsUsersLoginTellsWhenTwoUsersAreLoggedInAtStart()
        {
            // Two sessions, both marked true, replace the program's session source. Even with both
            // users present at start, the event must still fire.
            var sessions = Substitute.For<OsUsersLogin.ILoggedInSessions>();
            sessions.Get().Returns(new Dictionary<string, bool> { ["PC\\ann"] = true, ["PC\\bob"] = true });
            using var service = new ServiceContainer(b => b.RegisterInstance(sessions).As<OsUsersLogin.ILoggedInSessions>());
            var osUsersLogin = service.Container.Resolve<IOsUsersLogin>();
            var firstUserLoggedIn = false;
            osUsersLogin.FirstUserLoggedIn += (_, _) => firstUserLoggedIn = true;

            await service.Container.Resolve<IEnumerable<IManagedLifecycle>>().Single(l => l is IMainThread).StartAsync(default);
            await osUsersLogin.Init();

            Assert.True(firstUserLoggedIn);
        }

        [Fact]
        public async Task ADayOfThreatProtectStatisticsMarkedReportedIsNotReportedAgain()
        {
            // The scan source is replaced with a substitute so that the test can raise a scan
            // itself.
            var scans = Substitute.For<Domain.ThreatProtection.ThreatProtectReporting.IThreatProtectAdapter>();
            using var service = new ServiceContainer(b => b.RegisterInstance(scans).As<Domain.ThreatProtection.ThreatProtectReporting.IThreatProtectAdapter>());
            var statistics = service.Container.Resolve<CalsaTra.Domain.ThreatProtection.ThreatProtectDailyStatisticsReporting.IThreatProtectDailyStatisticsFetchingAdapter>();
            await ((IInitAsync)statistics).Init();
            var download = new Domain.ThreatProtection.Models.DownloadInfo { Id = "e1", ScanEndedAt = DateTimeOffset.UtcNow, FileScans = new Domain.ThreatProtection.Models.FileScanDetails[0] };
            // One download with no file scans is reported as scanned, with the flag false.
            scans.FileScanned += Raise.Event<EventHandler<(Domain.ThreatProtection.Models.DownloadInfo, bool)>>(scans, (download, false));
            var unreported = await statistics.GetUnreportedDailyStatistics();
            // The statistics are not updated at once, so the test polls up to 100 × 50 ms = 5 s
            // for them to appear.
            for (var i = 0; unreported.Count == 0 && i < 100; i++)
            {
                await Task.Delay(50);
                unreported = await statistics.GetUnreportedDailyStatistics();
            }

            // Each unreported day is marked with the record version just read. After that, none
            // may be returned again.
            await statistics.MarkAsReportedDailyStatistics(unreported.ToDictionary(d => d.Key, d => d.Value.RecordVersion));

            Assert.Single(unreported);
            Assert.Empty(await statistics.GetUnreportedDailyStatistics());
        }

        [Fact]
        public async Task UpdatesStopWhenTheOrgTurnsThemOffAfterARestart()
        {
            // An in-memory repository that starts with organisation updates enabled, so Init loads
            // an enabled setting.
            var repository = new Domain.Repository.RepositoryWithDefaultKey(new MemoryRepository(), new NullLog());
            await repository.Overwrite<Domain.Update.Models.OrgUpdateSettings>(new Domain.Update.Models.OrgUpdateSettings { IsUpdateEnabled = true });
            var adapter = Substitute.For<Domain.Update.Updates.IUpdateAdapter>();
            var updates = new Domain.Update.Updates(repository, adapter, new ManualTimer(), new ManualTimer(), new NullLog(), new Version(1, 0), new Clock(),
                new Domain.Update.Updates.Options(TimeSpan.FromMinutes(10), TimeSpan.Zero, Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), TimeSpan.FromHours(4),
                    TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(30), TimeSpan.FromMinutes(3), 1.5, new Domain.Update.Models.CertificateInfo("t", "n", "o"),
                    Domain.Update.Models.UpdateChannel.Default, TimeSpan.FromHours(6), TimeSpan.FromSeconds(2)));
            await updates.Init();

            // The centralized settings carry a default BoolSetting for AutoUpdates. The service
            // must read this as updates being turned off.
            await updates.Handle(new CalsaTra.Domain.User.Events.UserCentralizedSettingsChangedEvent(
                new CalsaTra.Domain.Api.Models.UserCentralizedSettings { AutoUpdates = new CalsaTra.Domain.Api.Models.BoolSetting() }, true));

            // Turning updates off must stop checking and also store the setting as disabled.
            adapter.Received().StopChecking();
            Assert.False((await repository.Get<Domain.Update.Models.OrgUpdateSettings>()).Value.IsUpdateEnabled);
        }
    }
}
