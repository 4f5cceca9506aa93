/*
 * Builds the UI process's Autofac registrations: Load adds timers, localization, dialogs,
 * OS-notification and event handlers, then calls RegisterServiceCommunication, and finally
 * registers the shell and every view model through RegisterViewModel. RegisterServiceCommunication
 * first adds the service-event mappers, then the adapters and update settings, and calls
 * RegisterNcp to wire the named-pipe messaging client, server, discovery monitor and data
 * protection. Almost every component is SingleInstance, so one shared object per container serves
 * every consumer; UiTimer and UiPeriodicTimer are the exceptions. The static TimeSpan fields hold
 * the timing values that are fed into option objects registered here. Registration order matters
 * wherever two components expose the same service, because for a single resolve Autofac returns
 * the one registered last.
 */
using System;
using System.IO;
using Autofac;
using Autofac.Core;
using Autofac.Features.Decorators;
using Caliburn.Micro;
using DalnoTro.Utils;
using CalsaTra.AlwaysOnVpn;
using CalsaTra.Authentication;
using CalsaTra.Authentication.LoginMethods.Azure;
using CalsaTra.Authentication.LoginMethods.Google;
using CalsaTra.Authentication.LoginMethods.JumpCloud;
using CalsaTra.Authentication.LoginMethods.Multiple;
using CalsaTra.Authentication.LoginMethods.Okta;
using CalsaTra.Authentication.LoginMethods.OneLogin;
using CalsaTra.Authentication.LoginMethods.Password;
using CalsaTra.Authentication.NoInternetAccess;
using CalsaTra.Authentication.Organization;
using CalsaTra.AppVersioning;
using CalsaTra.Browser;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Log;
using ILog = CalsaTra.Common.Domain.Log.ILog;
using static CalsaTra.Common.Infra.BugReports.BugSnag;
using CalsaTra.Common.Infra.Boot.Extensions;
using CalsaTra.Dialogs;
using CalsaTra.Dialogs.EventsHandlers;
using CalsaTra.Dialogs.Reauthentication;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Domain2.LoginFlow.Organization;
using CalsaTra.Domain2.Settings;
using CalsaTra.Domain2.Settings.AutoStart;
using CalsaTra.Domain2.Shutdown;
using CalsaTra.Domain2.Updates;
using CalsaTra.Domain2.Vpn;
using CalsaTra.Domain2.VpnStatus;
using CalsaTra.Infra;
using CalsaTra.Infra.Analytics;
using CalsaTra.Infra.AlwaysOnVpn;
using CalsaTra.Infra.AppLifeCycle;
using CalsaTra.Infra.AppLifeCycle.ServiceEventsMappers;
using CalsaTra.Infra.AppVersioning;
using CalsaTra.Infra.AppVersioning.ServiceEventsMappers;
using CalsaTra.Infra.AppVersioning.messagingServerMappers;
using CalsaTra.Infra.DeviceSecurityPosture;
using CalsaTra.Infra.DeviceSecurityPosture.ServiceEventsMappers;
using CalsaTra.Infra.FeatureFlags;
using CalsaTra.Infra.Gateways;
using CalsaTra.Infra.Gateways.ServiceEventsMappers;
using CalsaTra.Infra.KillSwitch;
using CalsaTra.Infra.KillSwitch.ServiceEventsMappers;
using CalsaTra.Infra.LoginFlow;
using CalsaTra.Infra.LoginFlow.ServiceEventsMappers;
using CalsaTra.Infra.ServiceCommunication;
using CalsaTra.Infra.Service;
using CalsaTra.Infra.Settings;
using CalsaTra.Infra.Settings.AutoStart;
using CalsaTra.Infra.Settings.ServiceEventsMappers;
using CalsaTra.Infra.User;
using CalsaTra.Infra.User.ServiceEventsMappers;
using CalsaTra.Infra.Updates;
using CalsaTra.Infra.Updates.ServiceEventsMappers;
using CalsaTra.Infra.Vpn;
using CalsaTra.Infra.Vpn.ServiceEventsMappers;
using CalsaTra.Infra.VpnStatus.ServiceEventsMappers;
using CalsaTra.Loading;
using CalsaTra.Localization;
using CalsaTra.Mfa;
using CalsaTra.Mfa.Enable;
using CalsaTra.Mfa.Login;
using CalsaTra.MainThread;
using CalsaTra.Main;
using CalsaTra.OsNotifications;
using CalsaTra.Onboarding;
using CalsaTra.Settings;
using CalsaTra.Shell;
using CalsaTra.Timer;
using CalsaTra.TrayIcon;
using BrareVan.Communication.Pipes;
using BrareVan.Communication.Pipes.Client;
using BrareVan.Communication.Pipes.Encryption;
using BrareVan.Communication.Pipes.PubSub;
using Hardcodet.Wpf.TaskbarNotification;

namespace CalsaTra.Boot.Modules
{
    /// <summary>
    /// Autofac module: Autofac invokes Load with the ContainerBuilder when the module is applied,
    /// and every registration made here and in the private helpers lands in that one builder.
    /// </summary>
    internal class UiModule : Module
    {
        /// <summary>
        /// Five minutes, passed as the first argument of Updates.Options in
        /// RegisterServiceCommunication; both Options arguments are TimeSpan, so swapping this with
        /// the reminder interval would still compile but exchange their meanings.
        /// </summary>
        internal static readonly TimeSpan ForcedUpdateLastCall = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Seven hours, passed as the second argument of Updates.Options alongside
        /// ForcedUpdateLastCall.
        /// </summary>
        internal static readonly TimeSpan OptionalUpdateReminderInterval = TimeSpan.FromHours(7);

        /// <summary>
        /// Three minutes, used only to build the QueryOptions singleton in RegisterNcp.
        /// </summary>
        internal static readonly TimeSpan ServiceQueryTimeoutBiggerThanApiTimeout = TimeSpan.FromMinutes(3);

        /// <summary>
        /// Registrations run top to bottom; moving a block only changes behaviour where two
        /// components share a service, since a single resolve gets the last one and an IEnumerable
        /// resolve gets all of them in this order.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // No lifetime is set, so Autofac's default instance-per-dependency applies and each
            // consumer receives its own timer; adding SingleInstance would make every consumer
            // share one timer's state.
            builder.RegisterType<UiTimer>()
                .AsImplementedInterfaces();

            // Also instance-per-dependency, for the same reason as UiTimer: each consumer gets a
            // separate periodic timer.
            builder.RegisterType<UiPeriodicTimer>()
                .AsImplementedInterfaces();

            builder.RegisterType<UiMainThread>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<CurrentDateTime>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<OnboardingHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // The decorator wraps whichever ILog registration the container holds, so every
            // resolved ILog is a BreadcrumbsLog around it; no ILog implementation is registered in
            // this module, and the decorator does not supply one on its own.
            builder.RegisterDecorator<BreadcrumbsLog, ILog>();

            builder.RegisterType<Culture>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<RegionAndLanguageHelper>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // Dialogs, OsNotifications, Browser and Shell are each both an imported namespace and
            // a type name here, so these registrations need the qualified form to name the type.
            builder.RegisterType<Dialogs.Dialogs>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // This handler is the dialogs-side one. A different type with the same short name is
            // registered in RegisterServiceCommunication, and both stay registered under their own interfaces.
            builder.RegisterType<Dialogs.EventsHandlers.ServiceNotRunningHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<MfaLoginAfterFirstSetupHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<Sms2FaDeprecationHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<RepositoryInaccessibleHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<OsNotifications.OsNotifications>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<IconFromPathForOsNotifications>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<HardcodetTaskbarIconOsNotificationsAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<VpnStateNotifyHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<UpdateAvailableHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<UpdateFailedHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<NotAcknowledgedForceableSettingsChangedHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<ThreatProtectNotifyHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<Browser.Browser>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<ProcessUriLauncher>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<KillSwitchFailedHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<FailedToActualizeSettingWithoutUserInteractionEventHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<ShutdownAppCmdHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // Registers the service-side mappers, adapters and pipe messaging before
            // PostLogoutNavigator, Shell and the view models.
            RegisterServiceCommunication(builder);

            // AsSelf is added on top of the interfaces so this navigator can also be resolved by
            // its concrete type; without it Autofac exposes only the interfaces.
            builder.RegisterType<PostLogoutNavigator>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            // Registered AsSelf as well as under its interfaces, and SingleInstance, so every
            // request for the shell, by class or by interface, gets the same object.
            builder.RegisterType<Shell.Shell>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            // ViewModels ...
            RegisterViewModel<AppVersionCriticalViewModel>(builder);
            // Each view model goes through RegisterViewModel, which decides its exposed services
            // from its base class; among view models sharing one base, a single resolve of that
            // base returns the last listed here, while an IEnumerable resolve returns them all in
            // this order.
            RegisterViewModel<MainViewModel>(builder);
            RegisterViewModel<MultipleLoginViewModel>(builder);
            RegisterViewModel<OrganizationViewModel>(builder);
            RegisterViewModel<GoogleLoginViewModel>(builder);
            RegisterViewModel<JumpCloudLoginViewModel>(builder);
            RegisterViewModel<AzureLoginViewModel>(builder);
            RegisterViewModel<OktaLoginViewModel>(builder);
            RegisterViewModel<OneLoginViewModel>(builder);
            RegisterViewModel<PasswordLoginControlViewModel>(builder);
            RegisterViewModel<LoginWindowViewModel>(builder);
            RegisterViewModel<NoInternetAccessWindowViewModel>(builder);
            RegisterViewModel<TrayIconViewModel>(builder);

            RegisterViewModel<SettingsWindowViewModel>(builder);
            RegisterViewModel<AlwaysOnVpnTemporaryOffStateWidgetViewModel>(builder);
            RegisterViewModel<GeneralSettingsViewModel>(builder);
            RegisterViewModel<AutoConnectSettingsViewModel>(builder);
            RegisterViewModel<VpnProtocolSettingsViewModel>(builder);
            RegisterViewModel<SmartAccessSettingsViewModel>(builder);
            RegisterViewModel<AccountSettingsViewModel>(builder);

            RegisterViewModel<ChooseMfaToEnableViewModel>(builder);
            RegisterViewModel<EnableMfaAppIntroViewModel>(builder);
            RegisterViewModel<EnableMfaSmsPhoneNumberViewModel>(builder);
            RegisterViewModel<EnableMfaAppScanCodeViewModel>(builder);
            RegisterViewModel<EnableMfaAppVerifyViewModel>(builder);
            RegisterViewModel<EnableMfaSmsVerifyViewModel>(builder);
            RegisterViewModel<EnableMfaRecoveryCodesViewModel>(builder);

            RegisterViewModel<LoginMfaAppViewModel>(builder);
            RegisterViewModel<LoginMfaSmsViewModel>(builder);
            RegisterViewModel<LoginMfaRecoveryCodeViewModel>(builder);
            // ...ViewModels
        }

        /// <summary>
        /// Called only from RegisterServiceCommunication. Each mapper is SingleInstance and exposed
        /// only through its interfaces, so a consumer asking for an IEnumerable of an interface
        /// they share receives every mapper registered here; a mapper left out of this list is
        /// simply never constructed by the container.
        /// </summary>
        private static void RegisterEventsMappers(ContainerBuilder builder)
        {
            builder.RegisterType<FeatureFlagsChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<FavoriteGatewaysSettingChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<UserLoggedInEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<UserLoggedOutEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<AppSupportabilityInfoChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<MustEnterMfaEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<MustSetupMfaEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<RedirectUserToLoginUriCmdMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<MfaForcedUserRemoteSettingChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<UserInfoEmailChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<OnboardingTosRequestedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<OnboardingPrivacyPolicyRequestedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<MfaConfigurationChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<VpnStateChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<UpdatesUserRemoteSettingChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<LocalVpnIpChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<VpnStateNotifyEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<NotAcknowledgedForceableSettingsChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<GatewaysChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<InitialGatewaysLoadFailedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<UserServicesChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<UpdateReadyEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<UpdateReadyOnRequestEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<UpdateStartedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<UpdateCheckFoundNothingEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<UpdateAttemptFailedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<ServiceStartedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<ShutdownAppCmdMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<VpnProtocolSettingChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<DisabledVpnProtocolsChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<AutoConnectTrustedNetworksChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<LanAccessSettingChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<IsAppStartAutoConnectEnabledChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<IsWiFiAutoConnectEnabledChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<AutoConnectToGatewayChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<WiFiChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<IsKillSwitchEnabledChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<ThreatBlockSettingChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<AutoStartEnabledChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<AreVpnNotificationsEnabledChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<AlwaysOnVpnEnabledChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<ThreatProtectSettingChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<ThreatProtectMalwareFoundEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<AlwaysOnVpnTemporaryTurnedOffMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<AlwaysOnVpnTemporaryOffAllowedMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<AlwaysOnVpnTemporaryOffDeniedMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<AlwaysOnVpnIsCurrentlyOffMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<SmartAccessDnsNameChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<SmartAccessRemoteSettingChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<DspIsPreliminaryBlockedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<DspIsBlockedChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<KillSwitchFailedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<IpInsightCountryChangedEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<FailedToActualizeSettingWithoutUserInteractionEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<RepositoryInaccessibleEventMapper>()
                .AsImplementedInterfaces()
                .SingleInstance();
        }

        /// <summary>
        /// Called once from Load. Mappers are registered first, then adapters and domain services,
        /// with RegisterNcp in the middle; the order matters only for components that expose the
        /// same service.
        /// </summary>
        private static void RegisterServiceCommunication(ContainerBuilder builder)
        {
            RegisterEventsMappers(builder);

            builder.RegisterType<LoginFlowAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<Infra.LoginFlow.Organization.OrganizationsAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // The queue is one shared instance, so every consumer enqueues into the same delay
            // queue.
            builder.RegisterType<ServiceChannelSharedDelayQueue>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // RegisterInstance exposes the Options object as its own concrete type, which is how
            // the queue's constructor receives the five-second value.
            builder.RegisterInstance(new ServiceChannelSharedDelayQueue.Options(TimeSpan.FromSeconds(5)));

            // Registered here rather than through RegisterViewModel, so this view model is exposed
            // only through its interfaces, not as itself or as any screen base class.
            builder.RegisterType<LoadingViewModel>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<SettingsAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<SettingsAcknowledgementAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<Reauthentication>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // TypedParameter supplies "CalsaTra.Service" to every constructor parameter of type
            // string, so a second string parameter added to WindowsService would receive the same
            // value; this name is distinct from the "CalsaTraService" pipe name used in
            // RegisterNcp.
            builder.RegisterType<WindowsService>()
                .WithParameter(new TypedParameter(typeof(string), "CalsaTra.Service"))
                .AsImplementedInterfaces()
                .SingleInstance();

            // Registers the pipe transport, messaging client and server that the adapters
            // registered around it resolve.
            RegisterNcp(builder);

            // Built from the static fields in constructor order: ForcedUpdateLastCall (5 min)
            // first, OptionalUpdateReminderInterval (7 h) second.
            builder.RegisterInstance(new Domain2.Updates.Updates.Options(ForcedUpdateLastCall, OptionalUpdateReminderInterval));

            builder.RegisterType<Domain2.Updates.Updates>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<WpfShutdown>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<AppDisposer>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<CalsaTra.Domain2.Vpn.ServiceNotRunningHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<AlwaysOnVpnMessagingAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<AppStartMessagingAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<UpdatesAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<GatewaysAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<VpnAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<UserAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<CurrentConnection>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<AutoStartSettingActualizer>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // Positional parameters bind by constructor position, so reordering the constructor's
            // parameters breaks this mapping without a compile error. Position 0 is the Windows
            // "Run" key path, position 1 is the entry assembly title used as the value name, and
            // position 2 is the running program's path used as the value data.
            builder.RegisterType<WinRegistryAutoStartAdapter>()
                .WithParameter(new PositionalParameter(0, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run"))
                .WithParameter(new PositionalParameter(1, EntryAssemblyInfo.Title))
                .WithParameter(new PositionalParameter(2, Environment.ProcessPath))
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<DspCheckAdapter>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // AsSelf lets this be resolved by its concrete type as well as through its interfaces.
            builder.RegisterType<DbMigrateToService>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            // Same as above: resolvable both by concrete type and through its interfaces.
            builder.RegisterType<OrgIdValidation>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<LoggingAnalytics>()
                .AsImplementedInterfaces()
                .SingleInstance();
        }

        /// <summary>
        /// Wires the named-pipe layer. The service pipe name "CalsaTraService" is written out four
        /// times in this method (RegisterNcp, the monitor options, PublicPipeWrapper and
        /// NcpDataProtect), so renaming the service pipe means changing every one of them together.
        /// </summary>
        private static void RegisterNcp(ContainerBuilder builder)
        {
            // The app's own pipe name depends on whether this process is the first running
            // instance, so a second copy listens on a separate name from the first. The service
            // pipe is always "CalsaTraService". Debug mode for the pipe layer is on only when a
            // file named "NcpDebug" exists next to the entry assembly; its contents are never
            // read.
            builder.RegisterNcp(
                new PipePublicName(AppSingleInstance.IsFirstInstance() ? "CalsaTraApp" : "CalsaTraAppSecondInstance"),
                new PipePublicName[] { new PipePublicName("CalsaTraService") }, File.Exists(GetExecutingPath("NcpDebug")));

            // Checks for the service pipe named "CalsaTraService" with a one-second interval
            // option. This name must match the service name passed to RegisterNcp.
            builder.Register(c => new NcpPipeDiscoveryServiceMonitor.Options("CalsaTraService", TimeSpan.FromSeconds(1))).SingleInstance();
            // The monitor gets its Options from the lambda registration above, which runs once on
            // first resolve because it is SingleInstance.
            builder.RegisterType<NcpPipeDiscoveryServiceMonitor>().AsImplementedInterfaces().SingleInstance();

            // QueryOptions is registered through a lambda with no As call, so it is exposed as its
            // own type and built once, carrying the three-minute timeout from
            // ServiceQueryTimeoutBiggerThanApiTimeout.
            builder.Register(c => new QueryOptions(ServiceQueryTimeoutBiggerThanApiTimeout)).SingleInstance();
            builder.RegisterType<NcpMessagingClient>().AsImplementedInterfaces().SingleInstance();

            // Constructed in the lambda with the service pipe name rather than resolved, so the
            // name comes from this literal and not from any container setting.
            builder.Register(c => new PublicPipeWrapper(new PipePublicName("CalsaTraService"))).AsImplementedInterfaces().SingleInstance();

            // IKeyStorage, IMessageCipher and IClientStreamPool are resolved from the container
            // when NcpDataProtect is first requested; none is registered directly in this module,
            // so resolution throws if the container lacks any of them. The pipe name is passed in
            // explicitly.
            builder.Register(c => new NcpDataProtect(c.Resolve<IKeyStorage>(), c.Resolve<IMessageCipher>(), c.Resolve<IClientStreamPool>(), new PipePublicName("CalsaTraService"))).AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<NcpMessagingServer>().AsImplementedInterfaces().SingleInstance();
        }

        /// <summary>
        /// Chooses which services a view model exposes from its base class. Branches are checked in
        /// order and the first match wins. IsSubclassOf is false for the base class itself, so a
        /// type equal to a base falls through to the else branch.
        /// </summary>
        private static void RegisterViewModel<T>(ContainerBuilder builder)
            where T : Screen
        {
            // The registration builder returned here is extended by exactly one branch below, and
            // every branch ends in SingleInstance, so each view model is one shared instance per
            // container.
            var sr = builder.RegisterType<T>();

                if (typeof(T).IsSubclassOf(typeof(B2BSingleAuthenticationTypeScreen)))
                {
                    // Exposed as its interfaces and as B2BSingleAuthenticationTypeScreen but not
                    // as itself, so resolving the concrete class through this registration fails;
                    // a consumer can take an IEnumerable of the base to get every such screen.
                    sr.AsImplementedInterfaces().As<B2BSingleAuthenticationTypeScreen>().SingleInstance();
                }
                else if (typeof(T).IsSubclassOf(typeof(B2BMfaScreen)))
                {
                    // Same pattern for MFA screens: interfaces plus B2BMfaScreen, without AsSelf.
                    sr.AsImplementedInterfaces().As<B2BMfaScreen>().SingleInstance();
                }
                else if (typeof(T).IsSubclassOf(typeof(SettingsScreen)))
                {
                    // Same pattern for settings screens: interfaces plus SettingsScreen, without
                    // AsSelf, so settings pages are reached through the base type or an
                    // IEnumerable of it.
                    sr.AsImplementedInterfaces().As<SettingsScreen>().SingleInstance();
                }
                else
                {
                    // A view model deriving none of the three bases is exposed as itself and its
                    // interfaces, so it can be resolved by its concrete type.
                    sr.AsImplementedInterfaces().AsSelf().SingleInstance();
                }
        }

        /// <summary>
        /// Joins the entry assembly's directory with fileName; for an entry assembly at
        /// C:\App\X.exe and "NcpDebug" the result is C:\App\NcpDebug. RegisterNcp uses it to decide
        /// whether the debug file exists.
        /// </summary>
        private static string GetExecutingPath(string fileName)
        {
            return Path.Combine(Path.GetDirectoryName(EntryAssemblyInfo.Location), fileName);
        }
    }
}
