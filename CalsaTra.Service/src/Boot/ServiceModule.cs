/*
 * Builds the service's Autofac container: Load registers logging, pipe messaging, VPN back ends,
 * kill switch and firewall, updates, the password-protected repository and threat protection,
 * mostly as single instances exposed through their interfaces. Settings come from the fields above
 * Load, from marker files beside the entry assembly ("ValsaliaDebug", "NcpDebug") and from
 * stage.ini, and data paths are rooted in the common application data folder. Some literals must
 * agree across registrations, such as the adapter names and the app pipe name, because separate
 * components receive the same value. Where a platform check fails, a mock or not-supported adapter
 * is registered instead, so consumers resolve the same interfaces either way. Apart from option
 * objects created in place, Autofac builds each component only when it is first resolved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Principal;
using System.ServiceProcess;
using Autofac;
using Autofac.Core;
using DalnoTro.KillSwitchSdk;
using DalnoTro.OpenVPNNetworkSdk;
using DalnoTro.ValsaLiaNetworkSdk;
using DalnoTro.Utils;
using Flare.Net;
using CalsaTra.Domain.IpInsights;
using CalsaTra.Domain.Vpn.Models;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Infra;
using static CalsaTra.Common.Infra.BugReports.BugSnag;
using CalsaTra.Common.Infra.Log;
using CalsaTra.Common.Infra.Boot.Extensions;
using CalsaTra.Common.Infra.Repository;
using CalsaTra.Service.Boot.DbMigrations;
using CalsaTra.Service.Communication.AppLifeCycle.AppEvents;
using CalsaTra.Service.Communication.AppLifeCycle.EventsAdapters;
using CalsaTra.Service.Communication.DeviceSecurityPosture.EventsAdapters;
using CalsaTra.Service.Communication.FeatureFlags;
using CalsaTra.Service.Communication.Gateways.EventsAdapters;
using CalsaTra.Service.Communication.Gateways.Listeners;
using CalsaTra.Service.Communication.IpInsights;
using CalsaTra.Service.Communication.KillSwitch;
using CalsaTra.Service.Communication.LoginFlow.EventsAdapters;
using CalsaTra.Service.Communication.LoginFlow.Listeners;
using CalsaTra.Service.Communication.NcpAdapter;
using CalsaTra.Service.Communication.Onboarding;
using CalsaTra.Service.Communication.Repository.EventsAdapters;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.Service.Communication.Settings.Acknowledgement;
using CalsaTra.Service.Communication.Settings.AlwaysOnVpn;
using CalsaTra.Service.Communication.Settings.AutoConnect;
using CalsaTra.Service.Communication.Settings.AutoStart;
using CalsaTra.Service.Communication.Settings.FailedActualize;
using CalsaTra.Service.Communication.Settings.FavoriteGateways;
using CalsaTra.Service.Communication.Settings.KillSwitch;
using CalsaTra.Service.Communication.Settings.LanAccess;
using CalsaTra.Service.Communication.Settings.ThreatBlock;
using CalsaTra.Service.Communication.Settings.ThreatProtect;
using CalsaTra.Service.Communication.Settings.VpnNotifications;
using CalsaTra.Service.Communication.ThreatProtection.EventsAdapters;
using CalsaTra.Service.Communication.Update.EventAdapters;
using CalsaTra.Service.Communication.Update.Listeners;
using CalsaTra.Service.Communication.User.EventsAdapters;
using CalsaTra.Service.Communication.User.Listeners;
using CalsaTra.Service.Communication.Vpn.EventsAdapters;
using CalsaTra.Service.Communication.Vpn.Listeners;
using CalsaTra.Service.Communication.VpnStatus.EventsAdapters;
using CalsaTra.Service.Communication.Versioning.EventsAdapters;
using CalsaTra.Service.Domain.AlwaysOnVpn;
using CalsaTra.Service.Domain.Firewall;
using CalsaTra.Service.Domain.OsUsers;
using CalsaTra.Service.Domain.User;
using CalsaTra.Service.Domain.Repository;
using CalsaTra.Service.Domain.Settings.LanAccess;
using CalsaTra.Service.Domain.SplitTunneling;
using CalsaTra.Service.Domain.ThreatProtection;
using CalsaTra.Service.Domain.Update;
using CalsaTra.Service.Domain.Update.Models;
using CalsaTra.Service.Infra.Firewall;
using CalsaTra.Service.Infra.OsMessageBox;
using CalsaTra.Service.Infra.ThreatProtection;
using CalsaTra.Service.Infra.Timers;
using CalsaTra.Service.Infra.Update;
using CalsaTra.Service.Infra.Vpn.ValsaLia;
using CalsaTra.Service.Infra.Vpn.OpenVpn;
using BrareVan.Communication.Pipes;
using Timer = CalsaTra.Service.Infra.Timers.Timer;
using HttpClient = System.Net.Http.HttpClient;

namespace CalsaTra.Service.Boot
{
    /// <summary>
    /// Autofac module that holds every service registration, so the host needs to register only
    /// this module to wire the whole service.
    /// </summary>
    public class ServiceModule : Module
    {
        /// <summary>
        /// Certificate description passed only as installerFileCertificate in Updates.Options,
        /// where the update logic checks downloaded installer files against it.
        /// </summary>
        private readonly CertificateInfo _fileSigningCertInfo = new CertificateInfo(
            certificateThumbprint: "6c8460c71705a019f5f78af957a57e55d564fb3a",
            certificateName: "lorberel s.a.",
            issuerOid: "2.5.4.15"
        );

        /// <summary>
        /// These durations, together with the growth rate and the installer sleep below, are used
        /// only to fill Updates.Options in Load, under parameter names that match the field names.
        /// </summary>
        private readonly TimeSpan _willBeForcedIn = TimeSpan.FromHours(4);
        private readonly TimeSpan _checkForUpdatesPeriod = TimeSpan.FromHours(6);
        private readonly TimeSpan _updateAttemptTimeout = TimeSpan.FromMinutes(2);
        private readonly TimeSpan _maxUpdateAttemptTimeout = TimeSpan.FromMinutes(30);
        private readonly TimeSpan _updateOnListenersGoneDelay = TimeSpan.FromMinutes(3);
        private readonly TimeSpan _preventUpdateLoopingIfTriedAsRecentAs = TimeSpan.FromMinutes(10);
        private readonly TimeSpan _updateOnServiceStartAttemptTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Evaluated once, when the module is constructed: dropping a file named ValsaliaDebug next
        /// to the entry assembly enlarges the log limits and turns on the ValsaLia debug flag, but
        /// only for the next service start.
        /// </summary>
        private readonly bool _isValsaliaDebugEnabled = File.Exists(GetExecutingPath("ValsaliaDebug"));

        /// <summary>
        /// Passed positionally to OpenVpnOptions together with the nullable connect timeout below;
        /// the ValsaLia timeout is supplied separately through a typed parameter.
        /// </summary>
        private const int OpenVpnConnectionRetryCount = 1;
        private readonly TimeSpan? OpenVpnConnectTimeout = TimeSpan.FromSeconds(10);
        private readonly TimeSpan? ValsaLiaVpnConnectTimeout = TimeSpan.FromSeconds(7);

        private const string FlareUpdateFeedUrl = "https://downloads.calsatra.example/win/latest/update.xml";
        /// <summary>
        /// Shared by FlareUpdater and Updates.Options, so both work on the same download folder;
        /// editing this one property moves it for both.
        /// </summary>
        private string FlareUpdateDownloadPath => GetAppCommonDataPath("Updates");
        private const string FlareUpdateProductName = "CalsaTra";

        private readonly TimeSpan _installerSleepBeforeAppProcessKill = TimeSpan.FromSeconds(2);

        private const string MessageBoxTitle = "CalsaTra";

        private readonly TimeSpan _repoInaccessibleMessageCooldownPeriod = TimeSpan.FromDays(1);

        /// <summary>
        /// These properties build a new path or string on each read; they are read only when the
        /// threat protect options are registered.
        /// </summary>
        private string ThreatProtectWritablePath         => GetAppCommonDataPath("ThreatProtect");
        private string ThreatProtectQuarantinePath       => GetAppCommonDataQuarantinePath();
        private string ThreatProtectDriverName           => "CalsaTraDownloadProtectDriver";
        private string ThreatProtectDriverAltitude       => "320002";
        /// <summary>
        /// Passed to FlareUpdater as its only bool constructor argument through a typed parameter.
        /// </summary>
        private const  bool DisableCertificateValidation = false;

        /// <summary>
        /// Example: with the common data folder at C:\ProgramData, logs go to
        /// C:\ProgramData\CalsaTra\slog.
        /// </summary>
        private string LogPath => GetAppCommonDataPath("slog");
        private string DbPath => GetAppCommonDataPath(Path.Combine("Protected", "service_db"));
        /// <summary>
        /// The database password is the SID (off Windows, the name) of the account the service runs
        /// as. If the service is moved to a different account, it will derive a different password
        /// and will not open an existing database.
        /// </summary>
        private string DbPassword => OperatingSystem.IsWindows() ? WindowsIdentity.GetCurrent().User.Value : Environment.UserName;

        /// <summary>
        /// Forwarded unchanged to Updates.Options as updateAttemptTimeoutsGrowthRate, alongside the
        /// 2 minute initial and 30 minute maximum attempt timeouts.
        /// </summary>
        private const double UpdateAttemptTimeoutsGrowthRate = 1.5;

        /// <summary>
        /// Registers every component. The order of calls matters mostly where two registrations
        /// could expose the same service, because Autofac hands out the later one when a single
        /// instance is requested.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // With the debug marker present each log file may reach 25 * 1024 * 1024 = 26,214,400
            // bytes and 16 files are kept; otherwise the limits are 3,145,728 bytes and 8 files.
            builder.RegisterInstance(new SerilogInstanceProvider.Options(
                logPath: LogPath,
                fileSizeLimitBytes: (_isValsaliaDebugEnabled ? 25 : 3) * 1024 * 1024,
                retainedFileCountLimit: _isValsaliaDebugEnabled ? 16 : 8
            ));

            builder.RegisterType<SerilogInstanceProvider>().AsImplementedInterfaces().SingleInstance();

            RegisterEventsAdapters(builder);
            // RegisterNcp also registers the app event mappers and the app message listeners, so
            // all pipe-facing components come from this one call.
            RegisterNcp(builder);

            // Registered without SingleInstance, so each consumer receives its own logger; this is
            // what lets each component call Init with its own name without renaming anyone else's
            // log.
            builder.RegisterType<SerilogAdapter>().AsImplementedInterfaces();
            // Every ILog handed out, including the ones resolved inside the lambdas below, is
            // wrapped in BreadcrumbsLog around the SerilogAdapter.
            builder.RegisterDecorator<BreadcrumbsLog, ILog>();

            // App is registered both as itself and as its interfaces, and because it is a single
            // instance all of these resolve to the same object.
            builder.RegisterType<App>().AsSelf().AsImplementedInterfaces().SingleInstance();

            // Exposes the entry assembly version as an instance, so any component that takes that
            // type in its constructor receives it.
            builder.RegisterInstance(EntryAssemblyInfo.Version);

            // The adapter name passed at position 0 must equal the TAP adapter name in
            // OpenVpnOptions. The name at position 2 must equal the ValsaLia name given to
            // ValsaLiaConnectionAdapter.Options. Otherwise the kill switch targets interfaces the
            // tunnels do not use.
            builder.RegisterType<KillSwitchManager>()
                .WithParameter(new PositionalParameter(0, "TAP-CalsaTra Windows Adapter V9"))
                .WithParameter(new PositionalParameter(1, null))
                .WithParameter(new PositionalParameter(2, "CalsaTra-ValsaLia"))
                .WithParameter(
                    (p, c) => p.ParameterType == typeof(Action<string>),
                    (p, c) =>
                    {
                        // Resolves a separate logger for the kill switch callback and names it, so
                        // SDK messages are logged under the KillSwitchManager name.
                        var log = c.Resolve<ILog>();
                        log.Init("KillSwitchManager");
                        return new Action<string>(msg => log.Info(msg));
                    }
                ).SingleInstance();

            // The typed List<string> argument gives the firewall adapter two executable paths: the
            // entry assembly and the OpenVPN binary computed by GetOpenVpnBinaryPath. This list is
            // built even when OpenVPN is not supported on the architecture.
            builder.RegisterType<KillSwitchSdkFirewallAdapter>()
                .WithParameter(
                    new TypedParameter(
                        typeof(List<string>),
                        new List<string>
                        {
                            EntryAssemblyInfo.Location,
                            GetOpenVpnBinaryPath(),
                        }
                    )
                )
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<Service.Domain.Firewall.Firewall>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<DisableFirewallWhenSplitTunneling>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // Options for AlwaysOnVpn: a 3 minute temporary-off duration and a list of seven deny
            // intervals, the first two zero, growing up to 3 hours; their use is inside
            // AlwaysOnVpn.
            builder.RegisterInstance(new AlwaysOnVpn.Options(
                temporaryOffDuration: TimeSpan.FromMinutes(3),
                denyIntervals: new[]
                {
                    TimeSpan.Zero,
                    TimeSpan.Zero,
                    TimeSpan.FromMinutes(1),
                    TimeSpan.FromMinutes(10),
                    TimeSpan.FromMinutes(30),
                    TimeSpan.FromHours(1),
                    TimeSpan.FromHours(3)
                }
            ));

            builder.RegisterType<AlwaysOnVpn>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<CurrentDateTime>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // Not a single instance, so every consumer gets its own Timer object rather than
            // sharing one.
            builder.RegisterType<Timer>()
                .AsImplementedInterfaces();

            // The 10 second TimeSpan is supplied to every TimeSpan parameter of the watcher's
            // constructor, because it is matched by type and not by name.
            builder.RegisterType<TimerBasedProcessSleepWatcher>()
                .WithParameter(new TypedParameter(typeof(TimeSpan), TimeSpan.FromSeconds(10)))
                .AsImplementedInterfaces()
                .SingleInstance();

            // Placed before the updater and ValsaLia registrations, but this order does not decide
            // construction order, which Autofac resolves lazily.
            RegisterOpenVpn(builder);

            // HttpClient is registered per dependency, so each consumer that asks for it receives
            // a new client.
            builder.RegisterType<HttpClient>();

            // FlareUpdater receives feed URL, product name and download path by constructor
            // position 0, 1 and 2; reordering its constructor parameters would silently swap these
            // strings.
            builder.RegisterType<FlareUpdater>()
                .WithParameter(new PositionalParameter(0, FlareUpdateFeedUrl))
                .WithParameter(new PositionalParameter(1, FlareUpdateProductName))
                .WithParameter(new PositionalParameter(2, FlareUpdateDownloadPath))
                .WithParameter(new TypedParameter(typeof(bool), DisableCertificateValidation))
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<FlareUpdateAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // Gathers the update timings, the installer certificate, the download path and the
            // channel read from stage.ini into the options consumed by Updates.
            builder.RegisterInstance(new Service.Domain.Update.Updates.Options(
                preventUpdateLoopingIfTriedAsRecentAs: _preventUpdateLoopingIfTriedAsRecentAs,
                updateOnServiceStartAttemptTimeout: _updateOnServiceStartAttemptTimeout,
                updateDownloadPath: FlareUpdateDownloadPath,
                willBeForcedIn: _willBeForcedIn,
                updateAttemptTimeout: _updateAttemptTimeout,
                maxUpdateAttemptTimeout: _maxUpdateAttemptTimeout,
                updateOnListenersGoneDelay: _updateOnListenersGoneDelay,
                updateAttemptTimeoutsGrowthRate: UpdateAttemptTimeoutsGrowthRate,
                installerFileCertificate: _fileSigningCertInfo,
                updateChannel: GetUpdateChannel(),
                checkForUpdatesPeriod: _checkForUpdatesPeriod,
                installerSleepBeforeAppProcessKill: _installerSleepBeforeAppProcessKill
            ));

            builder.RegisterType<Service.Domain.Update.Updates>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // Registers either the real ValsaLia adapter with its options or a mock, depending on
            // the SDK's architecture check.
            RegisterValsaLia(builder);

            RegisterServiceSettings(builder);

            // The database lives under ProgramData\CalsaTra\Protected\service_db.
            builder.RegisterInstance(new LiteDbRepository.Options(DbPath, DbPassword));
            // The repository options are built from DbPath and DbPassword when Load runs, so the
            // account identity is read once at registration time.
            builder.RegisterType<LiteDbRepository>()
                .AsImplementedInterfaces()
                .SingleInstance();
            // Also registered as its implemented interfaces; if it shares an interface with
            // LiteDbRepository, a single resolution of that interface yields this later
            // registration.
            builder.RegisterType<RepositoryWithDefaultKey>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<OsUsersLogin>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<LogoutActiveOsUserGuard>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<AppShutdownActiveOsUserGuard>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // The title reaches every string parameter of the message box constructor, because the
            // value is matched by type.
            builder.RegisterType<AllOsUsersMessageBox>()
                .WithParameter(new TypedParameter(typeof(string), MessageBoxTitle))
                .AsImplementedInterfaces()
                .SingleInstance();

            // The one-day cooldown is supplied as the handler's TimeSpan constructor argument.
            builder.RegisterType<Service.Domain.Repository.RepositoryInaccessibleHandler>()
                .WithParameter(new TypedParameter(typeof(TimeSpan), _repoInaccessibleMessageCooldownPeriod))
                .AsImplementedInterfaces()
                .SingleInstance();

            // Wraps each resolution of IMessagingClient with ResendServiceMessagingDecorator.
            builder.RegisterDecorator<ResendServiceMessagingDecorator, IMessagingClient>();

            // Last step of Load: a per-dependency periodic timer, IP country insights and the
            // database migration component.
            RegisterTimerIpInsightsAndDbMigration(builder);
        }

        /// <summary>
        /// Chooses between the real OpenVPN stack and a mock from the SDK's architecture check; on
        /// an unsupported architecture none of OpenVpnOptions, EnsureTapAdapter or OpenVpnManager
        /// is registered, so nothing else may depend on them directly.
        /// </summary>
        private void RegisterOpenVpn(ContainerBuilder builder)
        {
            if (DalnoTro.OpenVPNNetworkSdk.PlatformCompatibility.IsSupportedArchitecture())
            {
                // Registered only as itself, because it exists to construct the real manager and
                // hand it out through the registration below.
                builder.RegisterType<OpenVpnManagerAdapter>().SingleInstance();

                builder.RegisterType<EnsureTapAdapter>().AsImplementedInterfaces().SingleInstance();

                // The positional values of OpenVpnOptions must stay in the order its constructor
                // expects, since they are positional arguments; ipStackEventForcingEnabled is the
                // one passed by name.
                builder.RegisterInstance(
                    new OpenVpnOptions(
                        "tapcalsatra",
                        "TAP-CalsaTra Windows Adapter V9",
                        "{25e5f784-3628-4951-8434-3eac5a96fb20}",
                        OpenVpnConnectionRetryCount,
                        OpenVpnConnectTimeout,
                        ipStackEventForcingEnabled: true,
                        GetOpenVpnBinaryPath()
                    )
                ).SingleInstance();

                // Exposes the adapter's RealManager as its own service; since the adapter is a
                // single instance, every consumer shares one OpenVpnManager.
                builder
                    .Register((c, p) => c.Resolve<OpenVpnManagerAdapter>().RealManager)
                    .SingleInstance();

                builder.RegisterType<OpenVpnConnectionAdapter>()
                    .AsImplementedInterfaces()
                    .SingleInstance();
            }
            else
            {
                // On unsupported architectures the mock takes the same interfaces, so consumers
                // keep resolving without change.
                builder.RegisterType<OpenVpnConnectionAdapterMock>().AsImplementedInterfaces().SingleInstance();
            }
        }

        private void RegisterServiceSettings(ContainerBuilder builder)
        {
            // Registered as itself and as its interfaces as one shared instance, so both forms of
            // lookup reach the same setting object.
            builder.RegisterType<LanAccessSetting>()
                .AsSelf()
                .AsImplementedInterfaces()
                .SingleInstance();
        }

        private void RegisterTimerIpInsightsAndDbMigration(ContainerBuilder builder)
        {
            // Not a single instance, so each consumer gets its own periodic timer.
            builder.RegisterType<PeriodicTimer>()
                .AsImplementedInterfaces();

            builder.RegisterType<IpInsightsCountry>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<DbMigrateToService>()
                .AsImplementedInterfaces()
                .SingleInstance();
        }

        /// <summary>
        /// Registers the adapters that turn domain events into outgoing messages, all as single
        /// instances under their interfaces, then adds the threat protect components.
        /// </summary>
        private void RegisterEventsAdapters(ContainerBuilder builder)
        {
            builder.RegisterType<FeatureFlagsChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<VpnStateChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<FavoriteGatewaysSettingChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<UserLoggedInEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<UserLoggedOutEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<AppSupportabilityInfoChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<AlwaysOnVpnTemporaryOffStateAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<MustSetupMfaEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<OnboardingEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<RedirectUserToLoginUriCmdAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<MustEnterMfaEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<MfaForcedUserRemoteSettingChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<UserInfoEmailChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<MfaConfigurationChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<UpdatesUserRemoteSettingChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<LocalVpnIpChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<VpnStateNotifyEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<GatewaysChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<InitialGatewaysLoadFailedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<UserServicesChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<ServiceStartedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<ShutdownAppRequestedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<VpnProtocolSettingChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<DisabledVpnProtocolsChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<AutoConnectEventsAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<UpdateEventsAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<WiFiChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<IsKillSwitchEnabledChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<LanAccessSettingChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<ThreatBlockSettingChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<AutoStartEnabledChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<AreVpnNotificationsEnabledChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<AlwaysOnVpnEnabledChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<ThreatProtectSettingChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<ThreatProtectMalwareFoundEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<SmartAccessSettingChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<DspIsPreliminaryBlockedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<DspIsBlockedChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<KillSwitchFailedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<IpInsightCountryChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<FailedToActualizeSettingWithoutUserInteractionEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<RepositoryInaccessibleEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<NotAcknowledgedForceableSettingsChangedEventAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // Threat protect registration is made from here, so it happens as part of the events
            // adapter step in Load.
            RegisterThreatProtect(builder);
        }

        /// <summary>
        /// Returns a path beside the entry assembly. With an empty fileName, Path.Combine returns
        /// the directory itself, which is how the threat protect options get the installation
        /// folder.
        /// </summary>
        private static string GetExecutingPath(string fileName)
        {
            return Path.Combine(Path.GetDirectoryName(EntryAssemblyInfo.Location), fileName);
        }

        /// <summary>
        /// Reads the stage and modes entry of stage.ini next to the executable and parses it as an
        /// UpdateChannel, ignoring case. Any text that does not parse, including a missing entry
        /// that yields no text, falls back to UpdateChannel.Default, while a numeric string parses
        /// even if no member has that value.
        /// </summary>
        private UpdateChannel GetUpdateChannel()
        {
            var iniFile = new IniFile(GetExecutingPath("stage.ini"));
            return Enum.TryParse(iniFile.Read("stage", "modes"), true, out UpdateChannel channel)
                ? channel
                : UpdateChannel.Default;
        }
        
        /// <summary>
        /// When the SDK reports no architecture folder, an empty segment is passed. Path.Combine
        /// ignores empty segments, so the result falls back to Resources\openvpn-calsatra.exe.
        /// </summary>
        private static string GetOpenVpnBinaryPath()
        {
            // The architecture folder sits between Resources and the file name, giving
            // entry-folder\Resources\<arch>\openvpn-calsatra.exe when the SDK reports one.
            return Path.Combine(
                Path.GetDirectoryName(EntryAssemblyInfo.Location),
                "Resources",
                (DalnoTro.OpenVPNNetworkSdk.PlatformCompatibility.TryGetDefaultFolderBasedOnArchitecture(out string architectureFolder))
                    ? architectureFolder
                    : string.Empty,
                "openvpn-calsatra.exe");
        }

        /// <summary>
        /// Builds the OpenVpnManager with logging callbacks that pass every info and error message
        /// through Depersonalizer.HideIpAddresses before it reaches the log.
        /// </summary>
        private class OpenVpnManagerAdapter
        {
            public OpenVpnManager<ConnectionAttemptInfo> RealManager { get; }

            public OpenVpnManagerAdapter(OpenVpnOptions openVpnOptions, ILog log)
            {
                // Names the logger received by this adapter, which is its own instance because
                // ILog is registered per dependency.
                log.Init("OpenVpnManager");
                
                RealManager = new OpenVpnManager<ConnectionAttemptInfo>(
                    openVpnOptions,
                    infoMessage => log.Info(Depersonalizer.HideIpAddresses(infoMessage)), 
                    (message, exception) => log.Error(Depersonalizer.HideIpAddresses(message), exception)
                );
            }
        }

        /// <summary>
        /// Example: GetAppCommonDataPath("Updates") gives C:\ProgramData\CalsaTra\Updates when the
        /// common data folder is C:\ProgramData. Other callers pass nested segments such as
        /// Protected\service_db.
        /// </summary>
        private static string GetAppCommonDataPath(string filename)
        {
            var programDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            return Path.Combine(programDataPath, "CalsaTra", filename);
        }

        /// <summary>
        /// Quarantine is a sibling folder of ProgramData\CalsaTra, not a subfolder of it.
        /// </summary>
        private static string GetAppCommonDataQuarantinePath()
        {
            var programDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return Path.Combine(programDataPath, "CalsaTraQuarantine");
        }

        /// <summary>
        /// Registers threat protection, its reporting and its adapter options, then picks the real
        /// adapter or the not-supported one from the platform flag.
        /// </summary>
        private void RegisterThreatProtect(ContainerBuilder builder)
        {
            builder.RegisterType<ThreatProtect>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatProtectReporting>().AsImplementedInterfaces().SingleInstance();

            // These options are registered on every platform, even when the not-supported adapter
            // is chosen below.
            builder.RegisterInstance(new ThreatProtectAdapter.Options(
                writablePath: ThreatProtectWritablePath,
                quarantineFolder: ThreatProtectQuarantinePath,
                appInstallationFolderToFindNativeLibraries: GetExecutingPath(string.Empty),
                driverName: ThreatProtectDriverName,
                driverAltitude: ThreatProtectDriverAltitude));

            // The flag from CalsaTra.Common.Infra.PlatformCompatibility decides here, not the
            // network SDK checks used for OpenVPN and ValsaLia.
            if (CalsaTra.Common.Infra.PlatformCompatibility.IsSupportedThreatProtect)
            {
                builder.RegisterType<ThreatProtectAdapter>().AsImplementedInterfaces().SingleInstance();
            }
            else
            {
                // Takes the same interfaces as the real adapter, so ThreatProtect and its
                // reporting resolve either way.
                builder.RegisterType<NotSupportedThreatProtectAdapter>().AsImplementedInterfaces().SingleInstance();
            }
        }

        /// <summary>
        /// Sets up the named-pipe messaging: the service pipe, two client pipes and a debug flag
        /// enabled by an NcpDebug file beside the executable, then registers the messaging client,
        /// the unprotect component, the server, the event mappers and the command listeners.
        /// </summary>
        private static void RegisterNcp(ContainerBuilder builder)
        {
            builder.RegisterNcp(
                serviceName: new PipePublicName("CalsaTraService"),
                clients: new[]
                {
                    new PipePublicName("CalsaTraApp"),
                    new PipePublicName("CalsaTraAppSecondInstance")
                },
                isDebug: File.Exists(path: GetExecutingPath("NcpDebug"))
            );

            builder.RegisterType<NcpMessagingClient>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // Built by a lambda so the app pipe name can be passed explicitly alongside the
            // resolved key storage, cipher and client stream pool; the name must match the first
            // client given to RegisterNcp.
            builder.Register(c => new NcpDataUnprotect(
                c.Resolve<BrareVan.Communication.Pipes.Encryption.IKeyStorage>(),
                c.Resolve<BrareVan.Communication.Pipes.Encryption.IMessageCipher>(),
                c.Resolve<BrareVan.Communication.Pipes.Client.IClientStreamPool>(),
                new PipePublicName("CalsaTraApp"),
                c.Resolve<ILog>()
            ))
            .AsImplementedInterfaces()
            .SingleInstance();

            // The string "CalsaTraApp" matches the first client pipe name passed to RegisterNcp.
            builder.RegisterType<NcpMessagingServer>()
                .WithParameter(new TypedParameter(typeof(string), "CalsaTraApp"))
                .AsSelf()
                .AsImplementedInterfaces()
                .SingleInstance();

            // Mappers and listeners are registered after the server, inside this method, because
            // they belong to the same pipe setup.
            RegisterAppEventsMappers(builder);
            RegisterAppMessagesListeners(builder);
        }

        /// <summary>
        /// Registers the listeners that handle queries and commands arriving from the app, each as
        /// one shared instance under its interfaces.
        /// </summary>
        private static void RegisterAppMessagesListeners(ContainerBuilder builder)
        {
            builder.RegisterType<GetAuthenticationMethodsQueryListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<UserLoginCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<MfaCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<UserMfaSetupCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<UserOnboardingCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<UserRemoteSettingsCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<VpnConnectionCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<GatewaysCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<UpdateCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<AlwaysOnVpnSettingCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<AutoConnectSettingsCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<TrustedWiFiSettingsCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<AutoStartEnabledSettingCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<FavoriteGatewaysSettingCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<IsKillSwitchEnabledSettingCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<LanAccessSettingSettingCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<ThreatBlockSettingCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<AreVpnNotificationsEnabledSettingCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<VpnProtocolSettingCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<AlwaysOnVpnTemporaryOffCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<SmartAccessCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<ForceDspCurrentStatusCheckListener>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<SettingsAcknowledgementCommandsListener>()
                .AsImplementedInterfaces()
                .SingleInstance();
        }

        /// <summary>
        /// The two lifecycle mappers are registered as themselves as well as their interfaces, so
        /// they can also be resolved directly by type.
        /// </summary>
        private static void RegisterAppEventsMappers(ContainerBuilder builder)
        {
            builder.RegisterType<AppStartedEventMapper>()
                .AsSelf()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<AppIsShuttingDownEventMapper>()
                .AsSelf()
                .AsImplementedInterfaces()
                .SingleInstance();
        }

        /// <summary>
        /// Chooses the real ValsaLia connection stack or a mock from the ValsaLia SDK's
        /// architecture check.
        /// </summary>
        private void RegisterValsaLia(ContainerBuilder builder)
        {
            // On an unsupported architecture only a mock ValsaLia adapter is registered.
            if (DalnoTro.ValsaLiaNetworkSdk.PlatformCompatibility.IsSupportedArchitecture())
            {
                // The options are registered only as their own type. The adapter name must match
                // the third kill switch parameter, and the bool, debug flag and nullable timeout
                // reach the constructor by type.
                builder.RegisterType<ValsaLiaConnectionAdapter.Options>()
                    .WithParameter(new TypedParameter(typeof(string), "CalsaTra-ValsaLia"))
                    .WithParameter((p, c) => p.ParameterType == typeof(Action<string>), (p, c) =>
                    {
                        // Info messages are scrubbed of IP addresses and logged under the
                        // ValsaLiaManager name by a logger resolved just for this callback.
                        var log = c.Resolve<ILog>();
                        log.Init("ValsaLiaManager");
                        return new Action<string>(msg => log.Info(Depersonalizer.HideIpAddresses(msg), null));
                    })
                    .WithParameter((p, c) => p.ParameterType == typeof(Action<string, Exception>), (p, c) =>
                    {
                        // The error callback resolves a second, separate logger with the same name
                        // and writes the scrubbed message and exception at warning level, not
                        // error.
                        var log = c.Resolve<ILog>();
                        log.Init("ValsaLiaManager");
                        return new Action<string, Exception>((msg, ex) => log.Warn(Depersonalizer.HideIpAddresses(msg), ex));
                    })
                    .WithParameter(new TypedParameter(typeof(TimeSpan?), ValsaLiaVpnConnectTimeout))
                    .WithParameter(new TypedParameter(typeof(bool), _isValsaliaDebugEnabled))
                    .SingleInstance();

                // The adapter is a single instance, so the options above are built once, and the
                // callbacks keep their loggers for the life of the container.
                builder.RegisterType<ValsaLiaConnectionAdapter>()
                    .AsImplementedInterfaces()
                    .SingleInstance();
            }
            else
            {
                // The mock is registered under the same interfaces, so no ValsaLia options are
                // needed on unsupported architectures.
                builder.RegisterType<ValsaLiaConnectionAdapterMock>().AsImplementedInterfaces().SingleInstance();
            }
        }
    }
}
