/*
 * Registers the service's domain layer with Autofac: a module whose Load method adds each domain
 * component to the container, almost all as singletons exposed through the interfaces they
 * implement. A flag passed to the constructor changes only the Version value the container hands
 * out. Load registers the core components, registers Options instances next to the components that
 * take them, puts a caching decorator over IRepository, and then passes groups of registrations to
 * private helper methods. Nothing is built here. Instances are created when the container resolves
 * them, so registration order matters only where several types expose the same service.
 */
using System;
using Autofac;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Repository;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.AlwaysOnVpn;
using CalsaTra.Domain.ApiNotify;
using CalsaTra.Domain.AppContext;
using CalsaTra.Domain.AppVersioning;
using CalsaTra.Domain.AutoConnect;
using CalsaTra.Domain.DeviceId;
using CalsaTra.Domain.DeviceSecurityPosture;
using CalsaTra.Domain.DeviceSecurityPosture.Checkers;
using CalsaTra.Domain.FeatureFlags;
using CalsaTra.Domain.Gateways;
using CalsaTra.Domain.IpInsights;
using CalsaTra.Domain.KillSwitch;
using CalsaTra.Domain.Mfa;
using CalsaTra.Domain.Organizations;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Repository.Migrations;
using CalsaTra.Domain.Settings.Acknowledgement;
using CalsaTra.Domain.Settings.AlwaysOnVpn;
using CalsaTra.Domain.Settings.AppStartAutoConnect;
using CalsaTra.Domain.Settings.AutoConnectToGateway;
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
using CalsaTra.Domain.ThreatBlock;
using CalsaTra.Domain.ThreatProtection;
using CalsaTra.Domain.User;
using CalsaTra.Domain.Vpn;
using CalsaTra.Domain.VpnProtocolDisabling;
using CalsaTra.Domain.VpnStatus;
using CalsaTra.Domain.WiFi.TrustEvaluation;

namespace CalsaTra.Service.Boot
{
    /// <summary>
    /// Autofac module. Autofac calls Load with the builder when the module is registered, so every
    /// registration below lands in one ContainerBuilder and shares its lifetime rules.
    /// </summary>
    internal class DomainModule : Module
    {
        /// <summary>
        /// Set once by the constructor. It is read inside the Version lambda when Version is
        /// resolved, not when Load runs.
        /// </summary>
        private readonly bool _isTestEnv;

        /// <summary>
        /// Passing true makes every resolved Version 9999.0.0.0 instead of
        /// EntryAssemblyInfo.Version. Nothing else in the registrations changes.
        /// </summary>
        public DomainModule(bool isTestEnv)
        {
            _isTestEnv = isTestEnv;
        }

        protected override void Load(ContainerBuilder builder)
        {
            // Autofac's Module.Load has an empty body, so this call adds no registrations of its
            // own.
            base.Load(builder);

            // SingleInstance gives one shared object for the root container and all child scopes.
            // AsImplementedInterfaces exposes only the class's interfaces, so resolving
            // EventsBroker by its class type fails. The same applies to every line below written
            // this way.
            builder.RegisterType<EventsBroker>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<LoggingAnalytics>().AsImplementedInterfaces().SingleInstance();
            // This lambda registration has no lifetime call, so it uses Autofac's default
            // instance-per-dependency and runs again on each resolve. Its service type is Version,
            // the lambda's return type. In a test environment it yields 9999.0.0.0, which compares
            // greater than any Version whose major part is below 9999.
            builder.Register(ci => _isTestEnv ? new Version(9999, 0, 0, 0) : EntryAssemblyInfo.Version);

            builder.RegisterType<CalsaTra.Domain.User.EssentialLoginInfos.UserInfo>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CalsaTra.Domain.User.EssentialLoginInfos.ServiceCredentials>().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<CalsaTra.Domain.User.EssentialLoginInfos.UserCentralizedSettings>().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<CalsaTra.Domain.User.EssentialLoginInfos.UserServices>().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<CalsaTra.Domain.User.User>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<UserVerification>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<OnboardingFlow>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CalsaTra.Domain.AppContext.AppContext>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CalsaTra.Domain.Organizations.Organizations>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<Gateways>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<MfaConfiguration>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<IpInsights>().AsImplementedInterfaces().SingleInstance();

            // ApiNotifications
            builder.RegisterInstance(new ApiNotifications.Options(
                new[] { (0, 15), (15, 30), (30, 60) },
                new[] { (0, 60), (60, 300), (300, 1800) },
                TimeSpan.FromSeconds(1800)));
            // The ApiNotifications.Options object registered just above goes in through
            // RegisterInstance. It is therefore exposed as its own concrete type and handed, as
            // that same object, to any constructor that asks for ApiNotifications.Options. Its
            // arguments are positional: two arrays of three integer pairs each, and a TimeSpan of
            // 1800 seconds, which is 30 minutes.
            builder.RegisterType<ApiNotifications>().AsImplementedInterfaces().SingleInstance();

            // AsSelf is added to AsImplementedInterfaces, so VpnReconnect can also be resolved by
            // its concrete class. Because SingleInstance belongs to the registration, the class
            // and its interfaces all resolve to the same object.
            builder.RegisterType<VpnReconnect>().AsImplementedInterfaces().AsSelf().SingleInstance();
            builder.RegisterType<CalsaTra.Domain.Vpn.Vpn>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DistanceServerRatingCalculator>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<VpnTechnologyHistoryByNetwork>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<VpnProtocolChooser>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<AutoConnectToGatewaySetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<LanAccessSetting>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<VpnProtocolSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AreVpnNotificationsEnabledSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<IsKillSwitchEnabledSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AlwaysOnVpnSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatProtectSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatBlockSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<SettingsTracking>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<IsAppStartAutoConnectEnabledSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<TrustedNetworksSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<FavoriteGatewaysSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<IsWiFiAutoConnectEnabledSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<IsAutoStartEnabledSetting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ForceableSettingsAcknowledgement>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<AppStartAutoConnect>().AsImplementedInterfaces().SingleInstance();
            // As<IWifiTrustEvaluator> exposes only this one interface, unlike
            // AsImplementedInterfaces. Any other interface the class implements cannot be resolved
            // from this registration.
            builder.RegisterType<WifiTrustEvaluator>().As<IWifiTrustEvaluator>().SingleInstance();
            // Like the line above, only IIpConfigurationSettleGuard is exposed. Consumers must
            // depend on that interface and not on the class.
            builder.RegisterType<IpConfigurationSettleGuard>().As<IIpConfigurationSettleGuard>().SingleInstance();
            builder.RegisterType<WiFiAutoConnect>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<CurrentWiFiTrustTracker>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AutomaticConnection>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<RepositoryInaccessibleEventSource>().AsImplementedInterfaces().SingleInstance();
            // If this class or UserSettingsAndCacheRepository implements IRepository, resolving it
            // as IRepository returns it wrapped in the RepositoryCacheDecorator registered further
            // down in Load. Resolving it through its other interfaces is not affected by that
            // decorator.
            builder.RegisterType<AppContextRepository>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<UserSettingsAndCacheRepository>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<CurrentConnection>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CalsaTra.Domain.KillSwitch.KillSwitch>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CalsaTra.Domain.AlwaysOnVpn.AlwaysOnVpn>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CalsaTra.Domain.ThreatProtection.ThreatProtect>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatProtectMalwareEventsReporting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatProtectDailyStatisticsReporting>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AlwaysOnVpnAutoConnect>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatBlockDnsServers>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CalsaTra.Domain.ThreatBlock.ThreatBlock>().AsImplementedInterfaces().SingleInstance();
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

            builder.RegisterInstance(
                new DspCheckResultsSender.Options(TimeSpan.FromHours(3), TimeSpan.FromMinutes(1)));
            // Takes the DspCheckResultsSender.Options instance registered just above, built from
            // TimeSpans of 3 hours and 1 minute, in that order. Swapping the arguments would swap
            // them for the sender as well.
            builder.RegisterType<DspCheckResultsSender>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DspBlocking>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<AppVersioning>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<VpnProtocolDisabling>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<DeviceId>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DnsOrchestrator>().AsImplementedInterfaces().SingleInstance();

            // RepositoryCacheDecorator
            builder.RegisterDecorator<RepositoryCacheDecorator, IRepository>();

            builder.RegisterType<NotPreferredProtocolReporter>().AsImplementedInterfaces().SingleInstance();

            // The helpers add to the same builder after the main registrations. If a helper
            // registers a service type that is already present, a single resolve of that type
            // returns the last registration, while IEnumerable<T> returns all of them in
            // registration order.
            RegisterDspCheckers(builder);
            RegisterExternalSettings(builder);
            RegisterMigrations(builder);

            RegisterDspAndAutoDisconnect(builder);
        }

        /// <summary>
        /// Registers DspForceStatusUpdate and VpnAutoDisconnect as singletons through their
        /// interfaces. Load calls this after the migrations, so any interface these two share with
        /// earlier registrations resolves to one of them for single resolves.
        /// </summary>
        private void RegisterDspAndAutoDisconnect(ContainerBuilder builder)
        {
            builder.RegisterType<DspForceStatusUpdate>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<VpnAutoDisconnect>().AsImplementedInterfaces().SingleInstance();
        }

        /// <summary>
        /// Registers the externally managed config checker and twelve setting handlers, each as its
        /// own singleton. If the handlers share an interface, a consumer asking for IEnumerable of
        /// it receives all twelve in the order written here, and a single resolve gets the
        /// AlwaysOnVpn handler because it is registered last.
        /// </summary>
        private static void RegisterExternalSettings(ContainerBuilder builder)
        {
            // A 5-minute TimeSpan wrapped in the checker's Options type. Like the other Options
            // objects, it is registered as one shared instance of its concrete type.
            builder.RegisterInstance(
                new ExternallyManagedConfigChecker.Options(TimeSpan.FromMinutes(5)));
            builder.RegisterType<ExternallyManagedConfigChecker>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<AutoConnectOnLaunchExternalSettingHandler>().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<SelectedGatewayExternalSettingHandler>().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<AutoConnectOnUntrustedWiFiExternalSettingHandler>().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<AutoLaunchOnStartupExternalSettingHandler>().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<KillSwitchExternalSettingHandler>().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<StatusNotificationsExternalSettingHandler>().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<AppendTrustedNetworksExternalSettingHandler>().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<RemoveTrustedNetworksExternalSettingHandler>().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<WebProtectionExternalSettingHandler>().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<VpnProtocolExternalSettingHandler>().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<LanCentralAccessExternalSettingHandler>().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<AlwaysOnVpnExternalSettingHandler>().AsImplementedInterfaces()
                .SingleInstance();
        }

        /// <summary>
        /// Registers four checkers as singletons through their interfaces. Where they share an
        /// interface, enumeration order follows these lines: OS version, CalsaTra version, file
        /// exists, then device location.
        /// </summary>
        private static void RegisterDspCheckers(ContainerBuilder builder)
        {
            builder.RegisterType<OsVersionChecker>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CalsaTraVersionChecker>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<FileExistsChecker>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DeviceLocationChecker>().AsImplementedInterfaces().SingleInstance();
        }

        /// <summary>
        /// Registers two database migrators and two migrations as singletons. If they expose a
        /// common interface, an IEnumerable of it lists them in exactly this order, so reordering
        /// these lines changes the order a consumer sees them in.
        /// </summary>
        private static void RegisterMigrations(ContainerBuilder builder)
        {
            builder.RegisterType<AppContextDbMigrator>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<GatewaysMigration>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<TrustedNetworksSsidMigration>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<UserContextDbMigrator>().AsImplementedInterfaces().SingleInstance();
        }
    }
}
