/*
 * Entry point for the service process. On Windows it hosts itself as a service whose start and
 * stop callbacks drive App; elsewhere it runs as a console application with the same callbacks.
 * Starting reads an optional stage.ini to choose the API mode, builds the dependency container,
 * resolves several component groups early and then starts App. A failed start is logged, the
 * static fields are cleared so a later start rebuilds everything, and the error is reported and
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Infra.Boot.Modules;
using CalsaTra.Common.Infra.Boot.Native;
using CalsaTra.Common.Infra.BugReports;
using CalsaTra.Service.Boot;
using CalsaTra.Service.DebugMocks;
using CalsaTra.Service.Infra.OsUsers;
using DalnoTro.Utils;

namespace CalsaTra.Service
{
    public static class Program
    {
        private const string WinServiceName = "CalsaTra";

        /// <summary>
        /// Set only on Windows; it is registered into the container, so it must exist before Init
        /// runs.
        /// </summary>
        private static SessionChangesDelegatingService? _service;
        private static IContainer _container;
        private static ILog _log;
        private static App _app;

        public static void Main(string[] args)
        {
            if (!OperatingSystem.IsWindows())
            {
                ConsoleApplicationRunner.Run(Start, Stop);
                return;
            }

            CreateAndStartService();
        }

        private static void CreateAndStartService()
        {
            // The log is passed as a lambda because _log is assigned only later, in Init.
            _service = new SessionChangesDelegatingService(Start, Stop, () => _log)
            {
                ServiceName = WinServiceName
            };
            ServiceBase.Run(_service);
        }

        private static void Stop()
        {
            // Stop does not wait for App.Stop; it schedules it on the thread pool and then blocks
            // the caller for three seconds before returning.
            Task.Run(() => _app?.Stop());
            Thread.Sleep(TimeSpan.FromSeconds(3));
        }

        private static void Start()
        {
            // Returns at once; startup, including any exception it throws, happens in a
            // thread-pool task.
            Task.Run(OnStart);
        }

        private static async Task OnStart()
        {
            try
            {
                ConfigureEnvironment();
                Init();
                await _app.Start();
            }
            catch (Exception e)
            {
                if (_log is not null)
                {
                    _log.Fatal("Service start failed", e);
                }
                else
                {
                    LogException(e);
                }

                // With these cleared, the next Init sees a null _app and builds a fresh container.
                _container = null;
                _log = null;
                _app = null;

                BugSnag.SendUnhandled(e, "WindowsService");

                throw;
            }
        }

        private static void Init()
        {
            // A second start after a successful one reuses the existing container and App.
            if (_app is not null)
            {
                return;
            }

            BugSnag.Init("WindowsService");

            _container = BuildContainer();
            _log = _container.Resolve<ILog>();

            _log.Init("Program");
            _log.Info($"App start (version: {_container.Resolve<Version>()})");

            AppDomain.CurrentDomain.UnhandledException += (_, e) => { _log.Fatal("Unhandled exception", (Exception)e.ExceptionObject); };
            TaskScheduler.UnobservedTaskException += (_, e) => { _log.Error("UnobservedTaskException", e.Exception); };

            // Resolving these collections constructs every registered implementation of each
            // interface; the instances are not kept.
            _container.Resolve<IEnumerable<ILoadNativeFiles>>();
            _container.Resolve<IEnumerable<INeedToBeResolved>>();
            _container.Resolve<IEnumerable<IListen>>();

            _app = _container.Resolve<App>();
        }

        private static IContainer BuildContainer()
        {
            var containerBuilder = new ContainerBuilder();
            containerBuilder.RegisterModule(new EventAggregationAutoSubscriptionModule()).RegisterModule(new LogWireModule()).RegisterModule(new DomainModule(false)).RegisterModule(new InfrastructureModule()).RegisterModule(new ServiceModule());

            RegisterOsUsersInterfaces(containerBuilder);

            return containerBuilder.Build();
        }

        private static void RegisterOsUsersInterfaces(ContainerBuilder containerBuilder)
        {
            if (!OperatingSystem.IsWindows())
            {
                containerBuilder.RegisterInstance(new OsUsersLoginDebugMock(TimeSpan.FromDays(1))).AsImplementedInterfaces();
                return;
            }

            // Registered as an instance, so its implemented interfaces resolve to the running
            // service object.
            containerBuilder.RegisterInstance(_service).AsImplementedInterfaces();
            containerBuilder.RegisterType<WinApiActiveSessions>().AsImplementedInterfaces().SingleInstance();
        }

        private static void ConfigureEnvironment()
        {
            try
            {
                var iniPath = GetExecutingPath("stage.ini");
                // Without the file the static API settings keep their defaults.
                if (!File.Exists(iniPath))
                {
                    return;
                }

                var ini = new IniFile(iniPath);
                // Both flags compare the same entry, so at most one is true; any other value, e.g.
                // "prod", leaves both false.
                InfrastructureModule.IsTestApi = ini.Read("api", "modes").Equals("test", StringComparison.OrdinalIgnoreCase);
                InfrastructureModule.IsPreProdApi = ini.Read("api", "modes").Equals("pre-prod", StringComparison.OrdinalIgnoreCase);
                InfrastructureModule.TestApiPinnedPublicKey = ini.Read("pinnedPublicKey", "modes");
            }
            catch (IOException e)
            {
                LogException(e);
            }
        }

        private static string GetExecutingPath(string fileName)
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
        }

        private static string GetAppDataFullPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"CalsaTra\");
        }

        private static void LogException(Exception? ex)
        {
            try
            {
                // Used when _log is unavailable; any failure to write, such as a missing folder,
                // is swallowed.
                File.AppendAllText(Path.Combine(GetAppDataFullPath(), "logInit"), $"{DateTime.Now}|Service|{ex}");
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
