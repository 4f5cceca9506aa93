/*
 * Registers the domain layer with an Autofac container so that other code can resolve its services
 * by interface. Most types are registered as one shared instance under every interface they
 * implement, so all consumers of those interfaces share the same object and its state. Option
 * records are registered as ready-made instances next to the types they configure. Load registers
 * the core, settings, connection, notification and reporting services, wraps the repository
 * interface in a caching decorator, and then calls three private helpers for posture checkers,
 * externally managed setting handlers and migrations. The test flag given at construction changes
 * only the registered application version.
 */
using System;
using Autofac;
using DalnoTro.Utils;
using JetBrains.Annotations;
using CalsaTra.Domain.AlwaysOnVpn;
using CalsaTra.Domain.ApiNotify;
using CalsaTra.Domain.AppContext;
using CalsaTra.Domain.AppVersioning;
using CalsaTra.Domain.AutoConnect;
using CalsaTra.Domain.DeviceId;
using CalsaTra.Domain.DeviceSecurityPosture;
using CalsaTra.Domain.DeviceSecurityPosture.Checkers;
using CalsaTra.Domain.Events;
using CalsaTra.Domain.FeatureFlags;
using CalsaTra.Domain.Gateways;
using CalsaTra.Domain.IpInsights;
using CalsaTra.Domain.KillSwitch;
using CalsaTra.Domain.Mfa;
using CalsaTra.Domain.Organizations;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Repository.Migrations;
using CalsaTra.Domain.Settings.AlwaysOnVpn;
using CalsaTra.Domain.Settings.AppStartAutoConnect;
using CalsaTra.Domain.Settings.AutoConnectToGateway;
using CalsaTra.Domain.Settings.Acknowledgement;
using CalsaTra.Domain.Settings.AutoStart;
using CalsaTra.Domain.Settings.ExternallyManagedConfigSettings;
using CalsaTra.Domain.Settings.ExternallyManagedConfigSettings.Handlers;
using CalsaTra.Domain.Settings.FavoriteGateways;
using CalsaTra.Domain.Settings.KillSwitch;
using CalsaTra.Domain.Settings.LanAccess;
using CalsaTra.Domain.Settings.Protocol;
using CalsaTra.Domain.Settings.SmartAccess;
using CalsaTra.Domain.Settings.ThreatBlock;
using CalsaTra.Domain.Settings.ThreatProtection;
using CalsaTra.Domain.Settings.Tracking;
using CalsaTra.Domain.Settings.TrustedNetworks;
using CalsaTra.Domain.Settings.VpnNotifications;
using CalsaTra.Domain.Settings.WiFiAutoConnect;
using CalsaTra.Domain.Shutdown;
using CalsaTra.Domain.ThreatBlock;
using CalsaTra.Domain.ThreatProtection;
using CalsaTra.Domain.Updates;
using CalsaTra.Domain.User;
using CalsaTra.Domain.User.EssentialLoginInfos;
using CalsaTra.Domain.Vpn;
using CalsaTra.Domain.VpnProtocolDisabling;
using CalsaTra.Domain.VpnStatus;

namespace CalsaTra.Boot.Modules
{
    /// <summary>
    /// The JetBrains annotation marks the class as used, so code analysis does not report it as
    /// unused even though nothing in this file creates it.
    /// </summary>
    [UsedImplicitly]
    internal class DomainModule : Module
    {
        /// <summary>
        /// This flag is set once in the constructor and read later, when the Version delegate runs,
        /// rather than while the module is loading.
        /// </summary>
        private readonly bool _isTestEnv;

        /// <summary>
        /// Receives the test environment flag from whoever adds this module to the container
        /// builder.
        /// </summary>
        public DomainModule(bool isTestEnv)
        {
            _isTestEnv = isTestEnv;
        }

        /// <summary>
        /// Autofac calls this once when the module is registered with a ContainerBuilder. Every
        /// registration here only takes effect after the container is built, so a type may be
        /// listed before or after the services it depends on.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // One shared broker instance means every service that depends on its interfaces
            // publishes and subscribes through the same object.
            builder.RegisterType<EventsBroker>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<Domain.Analytics.UiActions>().AsImplementedInterfaces().SingleInstance();
            // This has no SingleInstance, so the delegate runs on each resolve. In a test
            // environment every component that takes a Version receives 9999.0.0.0; otherwise it
            // receives the version of the entry assembly.
            builder.Register(ci => _isTestEnv ? new Version(9999, 0, 0, 0) : EntryAssemblyInfo.Version);
            builder.RegisterType<UserInfo>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ServiceCredentials>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<UserCentralizedSettings>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<UserServices>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<User>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<OnboardingFlow>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<UserVerification>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<Domain.AppContext.AppContext>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<Organizations>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<Gateways>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<MfaConfiguration>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<IpInsights>().AsImplementedInterfaces().SingleInstance();
            // Both range lists are pairs of ints in which each range starts where the previous one
            // ends, for example (0, 60) then (60, 300). The last polling range ends at 30 * 60 =
            // 1800, the same number of seconds that pollingBackoff is built from, which is 30
            // minutes. Because RegisterInstance is used, this one object is handed to every
            // consumer of the Options type.
            builder.RegisterInstance(new ApiNotifications.Options(
                delayRanges: new[]
                {
                    (0, 15),
                    (15, 30),
                    (30, 60)
                },
                pollingRanges: new[]
                {
                    (0, 60),
                    (60, 5 * 60),
                    (5 * 60, 30 * 60),
                },
                pollingBackoff: TimeSpan.FromSeconds(30 * 60)));
            builder.RegisterType<ApiNotifications>()
                .AsImplementedInterfaces().SingleInstance();
            // AsSelf exposes the concrete type in addition to its interfaces. Resolving either the
            // class or one of its interfaces yields the same single instance, because the lifetime
            // belongs to this one registration.
            builder.RegisterType<VpnReconnect>()
                .AsImplementedInterfaces()
                .AsSelf().SingleInstance();
            builder.RegisterType<Vpn>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DistanceServerRatingCalculator>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<VpnTechnologyHistoryByNetwork>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<VpnProtocolChooser>().AsImplementedInterfaces().SingleInstance();

            // Each user setting is a singleton, so a change made through one consumer is visible
            // to every other consumer of that setting.
            builder.RegisterType<AutoConnectToGatewaySetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<VpnProtocolSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AreVpnNotificationsEnabledSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<IsKillSwitchEnabledSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AlwaysOnVpnSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatProtectSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatBlockSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<LanAccessSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<SettingsTracking>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<IsAppStartAutoConnectEnabledSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<TrustedNetworksSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<FavoriteGatewaysSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<IsWiFiAutoConnectEnabledSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<IsAutoStartEnabledSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ForceableSettingsAcknowledgement>().AsImplementedInterfaces().SingleInstance();

            // The automatic connection services are registered after the settings they are grouped
            // with, although Autofac does not require this order.
            builder.RegisterType<AppStartAutoConnect>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<WiFiAutoConnect>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AutomaticConnection>().AsImplementedInterfaces().SingleInstance();

            // The repository types are singletons; any of them resolved as the common IRepository
            // is wrapped by the decorator registered further down.
            builder.RegisterType<RepositoryInaccessibleEventAdapter>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AppContextRepository>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<UserSettingsAndCacheRepository>().AsImplementedInterfaces().SingleInstance();
            // The two values come from static members of InfrastructureModule, so this module and
            // that one read the same forced update and reminder timing.
            builder.RegisterInstance(new Updates.Options(
                InfrastructureModule.ForcedUpdateLastCall,
                InfrastructureModule.OptionalUpdateReminderInterval));
            builder.RegisterType<Updates>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<WpfShutdown>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AppDisposer>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CurrentConnection>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<KillSwitch>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AlwaysOnVpn>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatProtect>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatProtectMalwareEventsReporting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatProtectDailyStatisticsReporting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AlwaysOnVpnAutoConnect>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AlwaysOnVpnTemporaryOff>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatBlockDnsServers>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatBlock>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<MultiProtocolServerVpn>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<VpnStateNotifications>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<LocalIpNotifier>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<VpnConnectionsNotifier>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<SmartAccessOnlineSettings>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CustomDnses>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DspRules>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<FeatureFlagsPrivate>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<FeatureFlagsPublic>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatProtectConfiguration>().AsImplementedInterfaces().SingleInstance();

            // The Options constructor takes two positional durations, 3 hours and then 1 minute.
            // What each one means is fixed by the order of that constructor's parameters.
            builder.RegisterInstance(
                new DspCheckResultsSender.Options(
                    TimeSpan.FromHours(3),
                    TimeSpan.FromMinutes(1)));
            builder.RegisterType<DspCheckResultsSender>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DspBlocking>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AppVersioning>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<VpnProtocolDisabling>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DeviceId>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DnsOrchestrator>().AsImplementedInterfaces().SingleInstance();

            // Every IRepository resolved from the container comes back wrapped in
            // RepositoryCacheDecorator, which receives the inner implementation. The wrapped
            // object therefore shares the inner implementation's single instance lifetime.
            builder.RegisterDecorator<Common.Domain.Repository.RepositoryCacheDecorator, Common.Domain.Repository.IRepository>();

            // These helpers add to the same builder, so their registrations are part of this
            // module just like the ones above.
            RegisterDspCheckers(builder);
            RegisterExternalSettings(builder);
            RegisterMigrations(builder);
        }

        /// <summary>
        /// Registers the periodic checker for externally managed configuration, with a 5 minute
        /// check period, together with one handler per supported setting. Trusted networks have
        /// separate handlers for appending and removing entries.
        /// </summary>
        private static void RegisterExternalSettings(ContainerBuilder builder)
        {
            builder.RegisterInstance(new ExternallyManagedConfigChecker.Options(
                checkPeriod: TimeSpan.FromMinutes(5)));
            builder.RegisterType<ExternallyManagedConfigChecker>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AutoConnectOnLaunchExternalSettingHandler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<SelectedGatewayExternalSettingHandler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AutoConnectOnUntrustedWiFiExternalSettingHandler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AutoLaunchOnStartupExternalSettingHandler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<KillSwitchExternalSettingHandler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<StatusNotificationsExternalSettingHandler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AppendTrustedNetworksExternalSettingHandler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<RemoveTrustedNetworksExternalSettingHandler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<WebProtectionExternalSettingHandler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<VpnProtocolExternalSettingHandler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<LanCentralAccessExternalSettingHandler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AlwaysOnVpnExternalSettingHandler>().AsImplementedInterfaces().SingleInstance();
        }

        /// <summary>
        /// Registers the device security posture checkers as singletons under all their interfaces.
        /// A consumer that asks for a shared interface as a collection would receive all four of
        /// them.
        /// </summary>
        private static void RegisterDspCheckers(ContainerBuilder builder)
        {
            builder.RegisterType<OsVersionChecker>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CalsaTraVersionChecker>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<FileExistsChecker>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DeviceLocationChecker>().AsImplementedInterfaces().SingleInstance();
        }

        /// <summary>
        /// Registers the gateway migration and the user context database migrator as singletons
        /// under their interfaces.
        /// </summary>
        private static void RegisterMigrations(ContainerBuilder builder)
        {
            builder.RegisterType<GatewaysMigration>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<UserContextDbMigrator>().AsImplementedInterfaces().SingleInstance();
        }
    }
}
