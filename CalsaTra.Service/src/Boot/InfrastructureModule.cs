/*
 * Registers the service's infrastructure with Autofac: the encrypted settings database, the API
 * SDK clients and their HTTP handler factories, the MQTT notifications service, Wi-Fi monitoring,
 * analytics, settings trackers and the protocol disablers. Endpoints and the certificate pin come
 * from the static IsTestApi, IsPreProdApi and TestApiPinnedPublicKey, which Load reads once and
 * passes as parameter values, so they must be set before the module loads. Almost every
 * registration is SingleInstance, so one shared object serves the whole container. Four
 * B2BHandlersFactory registrations differ only in their options: the unnamed one is the default,
 * and the named ones are injected into chosen APIs through parameter predicates.
 */
using System;
using System.IO;
using Autofac;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ValsaLiaNetworkSdk;
using DalnoTro.Utils;
using CalsaTra.Common.Infra.Log;
using CalsaTra.Common.Infra.Os;
using CalsaTra.Common.Infra.Repository;
using CalsaTra.Domain.DeviceId;
using CalsaTra.Infrastructure.Analytics;
using CalsaTra.Infrastructure.Api;
using CalsaTra.Infrastructure.Api.Extensions;
using CalsaTra.Infrastructure.Api.Handlers;
using CalsaTra.Infrastructure.Api.Models;
using CalsaTra.Infrastructure.ApiNotify;
using CalsaTra.Infrastructure.Dsp;
using CalsaTra.Infrastructure.DeviceId;
using CalsaTra.Infrastructure.ExternallyManagedConfigSettings;
using CalsaTra.Infrastructure.MainThread;
using CalsaTra.Infrastructure.Network;
using CalsaTra.Infrastructure.Repository.Migrations.Helpers;
using CalsaTra.Infrastructure.SettingsTracking.Trackers;
using CalsaTra.Infrastructure.User;
using CalsaTra.Infrastructure.Vpn;
using CalsaTra.Infrastructure.VpnProtocolDisabling;
using CalsaTra.Infrastructure.WiFi;

namespace CalsaTra.Service.Boot
{
    /// <summary>
    /// Holds the environment switches and well-known URIs as statics and does the registrations in
    /// Load.
    /// </summary>
    internal class InfrastructureModule : Module
    {
        /// <summary>
        /// IsTestApi is checked before IsPreProdApi, so when both are set the test URL wins. Being
        /// a getter, it follows flag changes made after Load.
        /// </summary>
        internal static string ControlPanelBaseUrl => IsTestApi
            ? "http://cp-staging.calsatra.example"
            : IsPreProdApi
            ? "https://cp-pre-prod.calsatra.example"
            : "https://cp.calsatra.example";
        
        /// <summary>
        /// Each of these getters builds a new Uri on every read.
        /// </summary>
        internal static Uri GetHelpUri => new Uri("https://help.calsatra.example/docs");
        internal static Uri GetLearnMoreUri => new Uri("https://help.calsatra.example/docs/how-to-share-through-smart-remote-access");
        internal static Uri TosUri => new Uri("https://calsatra.example/terms-of-service/");
        internal static Uri HomeWebsiteUri => new Uri("https://calsatra.example/");
        internal static Uri DownloadWebsiteUri => new Uri("https://calsatra.example/download/windows/");
        /// <summary>
        /// The leading slash makes the relative part replace any path of the base, so the result is
        /// the control panel host followed by /forgot-password.
        /// </summary>
        internal static Uri PasswordResetRelativeUri => new Uri(new Uri(ControlPanelBaseUrl), "/forgot-password");
        /// <summary>
        /// Read by ControlPanelBaseUrl, PinnedPublicKey, AuthUrl, ApiUrl and AnalyticsUrl.
        /// </summary>
        internal static bool IsTestApi { get; set; }
        /// <summary>
        /// Only consulted when IsTestApi is false. AnalyticsUrl ignores it, so pre-prod uses the
        /// non-test analytics endpoint.
        /// </summary>
        internal static bool IsPreProdApi { get; set; }

        internal static TimeSpan ForcedUpdateLastCall = TimeSpan.FromMinutes(5);
        internal static TimeSpan OptionalUpdateReminderInterval = TimeSpan.FromHours(7);

        /// <summary>
        /// Test mode only: the public key of the test backend, named in stage.ini; empty keeps the
        /// product's pin.
        /// </summary>
        internal static string TestApiPinnedPublicKey { get; set; }

        /// <summary>
        /// Pre-prod always gets the product pin; only test mode can swap it. Each read inside Load
        /// hands the current value to a handler factory or to MqttNotificationsService.
        /// </summary>
        private string PinnedPublicKey => IsTestApi && !string.IsNullOrEmpty(TestApiPinnedPublicKey)
            ? TestApiPinnedPublicKey
            : ProductPinnedPublicKey;

        /// <summary>
        /// Hex text passed on as a string through PinnedPublicKey; nothing here parses it.
        /// </summary>
        private readonly string ProductPinnedPublicKey = "3082010A0282010100E0C2F589585057115A4287F74D6F" +
                                                  "80A4EAF89FE720A11BD48F61BBDEA256972E9C4B9741" +
                                                  "FED81F5150424FB1AE0EFA94488F01A66ED08D69ACBE" +
                                                  "9AFFAF7A7D4827ECC7385ACF82682AF10A2892144E3F" +
                                                  "D68F84C609701C80CBC9025FE91F57FF238D59B98B63" +
                                                  "F63E3523FCD2D854083F58533061D1CC396877CA1635" +
                                                  "9FB0336E71062C4D672B8A9F50023AB73AF52B9C3337" +
                                                  "4E94BD7C364C17AC895606C1AF8D1A08D2AB8EF424CB" +
                                                  "65FE720856938CEC81D053D42337CF72FE1D4019E541" +
                                                  "E6AA9153F93D4931E8F1B456861115CF3A855D09364B" +
                                                  "F98A8226D9AFA6F155F44D670A0254F2E335C2C38EF7" +
                                                  "6BE556726D9A4263D3D9BA5C801EBF30BFC794561D7D" +
                                                  "0203010001";

        /// <summary>
        /// Same precedence as ControlPanelBaseUrl: test, then pre-prod, then production.
        /// </summary>
        private string AuthUrl => IsTestApi
            ? "https://auth-test.calsatra.example"
            : IsPreProdApi
            ? "https://auth-pre-prod.calsatra.example"
            : "https://auth.calsatra.example";

        /// <summary>
        /// Passed to the shared Configuration as its third constructor argument.
        /// </summary>
        private string ApiUrl => IsTestApi
            ? "https://api-test.calsatra.example"
            : IsPreProdApi
            ? "https://api-pre-prod.calsatra.example"
            : "https://api.calsatra.example";

        /// <summary>
        /// Only two choices here: test or not.
        /// </summary>
        private string AnalyticsUrl => IsTestApi
            ? "https://applytics-test.calsatra.example"
            : "https://applytics.calsatra.example";

        /// <summary>
        /// Lives in the per-user ApplicationData folder, so each account that runs the process gets
        /// its own database file.
        /// </summary>
        private string DbPath => GetAppLocalPath("settings2");
        /// <summary>
        /// Computed once in Load and stored in LiteDbRepository.Options.
        /// </summary>
        private string DbPassword => GetDbPassword();

        /// <summary>
        /// LogPath is the slog entry inside the ServiceLogPath folder; both sit under
        /// CommonApplicationData, which all accounts share.
        /// </summary>
        private string LogPath => GetAppCommonPath("slog");
        private string ServiceLogPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CalsaTra");

        /// <summary>
        /// Resolved next to the entry assembly, so it moves with the install folder.
        /// </summary>
        private string PresetOrgIdPath => Path.Combine(
            Path.GetDirectoryName(EntryAssemblyInfo.Location),
            "organization"
        );

        /// <summary>
        /// These three paths sit beside the entry assembly and are handed to
        /// DisabledFromInstaller.Options in RegisterProtocolDisablers.
        /// </summary>
        private string DisableOpenVpnUdpPath => Path.Combine(
            Path.GetDirectoryName(EntryAssemblyInfo.Location),
            "disableOpenVpnUdp"
        );

        private string DisableOpenVpnTcpPath => Path.Combine(
            Path.GetDirectoryName(EntryAssemblyInfo.Location),
            "disableOpenVpnTcp"
        );

        private string DisableValsaLiaPath => Path.Combine(
            Path.GetDirectoryName(EntryAssemblyInfo.Location),
            "disableValsaLia"
        );

        /// <summary>
        /// Registration order matters only where Autofac lets the last one win. Every unnamed
        /// service below is registered once, so order does not change what resolves.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // Runs the base Module.Load before any registration here.
            base.Load(builder);

            // main thread
            builder.RegisterType<MainThread>().AsImplementedInterfaces().SingleInstance();

            // device id
            builder.RegisterType<TpmDeviceIdGenerator>().As<ITpmDeviceIdGenerator>().SingleInstance();
            builder.RegisterType<SmbiosUuidDeviceIdGenerator>().As<ISmbiosUuidDeviceIdGenerator>().SingleInstance();
            builder.RegisterType<OemSerialDeviceIdGenerator>().As<IOemSerialDeviceIdGenerator>().SingleInstance();

            // log
            builder.RegisterType<SerilogAdapter>().AsImplementedInterfaces();

            // database
            builder.RegisterInstance(new LiteDbRepository.Options(DbPath, DbPassword));
            // Takes the Options instance registered just above; the single instance keeps one open
            // database per container.
            builder.RegisterType<LiteDbRepository>().AsImplementedInterfaces().SingleInstance();

            // api sdk
            builder.RegisterType<Configuration>().WithParameter(new PositionalParameter(0, "")).WithParameter(new PositionalParameter(1, AuthUrl)).WithParameter(new PositionalParameter(2, ApiUrl)).SingleInstance();
            // Must stay a single instance: it holds the current tokens in a field, so API clients,
            // the refresh extension and IApiTokens callers must all share one object. Separate
            // instances would each start with no tokens.
            builder.RegisterType<TokensStorageExtension>().AsImplementedInterfaces().SingleInstance();

            // The TypedParameter gives this type its own Configuration with an empty API URL and
            // only AuthUrl, overriding the shared one. The predicate swaps in the ForTokensRefresh
            // handler factory for any ICustomHandlersFactory parameter.
            builder.RegisterType<TokensRefreshExtension<TokensWith2Fa>>().WithParameter(
                new TypedParameter(typeof(Configuration),
                new Configuration("", apiUrl: "", authUrl: AuthUrl))).WithParameter(
                (pi, cc) => pi.ParameterType == typeof(ICustomHandlersFactory),
                (pi, cc) => cc.ResolveNamed<ICustomHandlersFactory>("ForTokensRefresh"))
                .SingleInstance();
            // Registered as the base ExceptionMapExtension type, so code asking for
            // ExceptionMapExtension receives this subclass.
            builder.RegisterType<B2BExceptionMapExtension>().As<ExceptionMapExtension>().SingleInstance();

            // One shared instance lets MfaApplySetupTokenHandler read the token that other code
            // writes; a per-resolve instance would always be empty.
            builder.RegisterType<MfaSetupTokenStorage>().SingleInstance();

            // The unnamed factory serves every ICustomHandlersFactory parameter that has no named
            // override. The TypedParameter for string fills any string constructor parameter with
            // the pin.
            builder.RegisterType<B2BHandlersFactory>()
                   .WithParameter(new TypedParameter(typeof(string), PinnedPublicKey))
                   .WithParameter(new TypedParameter(typeof(B2BHandlersFactory.Options),
                                                     new B2BHandlersFactory.Options(true, true, true, false,
                                                                                    true)))
                   .As<ICustomHandlersFactory>()
                   .SingleInstance();

            // Same as the default except the third option flag is false.
            builder.RegisterType<B2BHandlersFactory>()
                   .WithParameter(new TypedParameter(typeof(string), PinnedPublicKey))
                   .WithParameter(new TypedParameter(typeof(B2BHandlersFactory.Options),
                                                     new B2BHandlersFactory.Options(true, true, false, false,
                                                                                    true)))
                   .Named<ICustomHandlersFactory>("WithoutRetry")
                   .SingleInstance();

            // Against the default, the third and fifth flags are false and the fourth is true.
            builder.RegisterType<B2BHandlersFactory>()
                   .WithParameter(new TypedParameter(typeof(string), PinnedPublicKey))
                   .WithParameter(new TypedParameter(typeof(B2BHandlersFactory.Options),
                                                     new B2BHandlersFactory.Options(true, true, false, true,
                                                                                    false)))
                   .Named<ICustomHandlersFactory>("ForAuthentication")
                   .SingleInstance();

            // Against the default, only the fifth flag is false.
            builder.RegisterType<B2BHandlersFactory>()
                   .WithParameter(new TypedParameter(typeof(string), PinnedPublicKey))
                   .WithParameter(new TypedParameter(typeof(B2BHandlersFactory.Options),
                                                     new B2BHandlersFactory.Options(true, true, true, false,
                                                                                    false)))
                   .Named<ICustomHandlersFactory>("ForTokensRefresh")
                   .SingleInstance();

            // The predicate matches by parameter type, so whichever position the factory parameter
            // has, it gets the ForAuthentication factory.
            builder.RegisterType<AuthenticationApi>().WithParameter(
                (pi, cc) => pi.ParameterType == typeof(ICustomHandlersFactory),
                (pi, cc) => cc.ResolveNamed<ICustomHandlersFactory>("ForAuthentication")
                ).AsImplementedInterfaces().SingleInstance();

            // Uses the WithoutRetry factory in the same way.
            builder.RegisterType<NotificationsApi>().WithParameter(
                (pi, cc) => pi.ParameterType == typeof(ICustomHandlersFactory),
                (pi, cc) => cc.ResolveNamed<ICustomHandlersFactory>("WithoutRetry")
                ).AsImplementedInterfaces().SingleInstance();

            // These have no parameter overrides, so any ICustomHandlersFactory they need resolves
            // to the unnamed factory.
            builder.RegisterType<AppVersioningApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ConnectionsApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DspApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatProtectApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatProtectReportingApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<GatewaysApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<InsightsApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<MfaConfigurationApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<MfaEnableApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<MfaDisableApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<UserVerificationApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ValsaLiaApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<OrganizationsApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ServiceCredentialsApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<SettingsTrackingApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<SmartAccessApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatBlockApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<UserInfoApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<UserCentralizedSettingsApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<UserServicesApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<OAuthExchangeToken>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<FeatureFlagsApi>().AsImplementedInterfaces().SingleInstance();

            // Its string constructor parameter receives the pin, which backs the certificate check
            // used when StartListening connects over mqtts.
            builder.RegisterType<MqttNotificationsService>()
                   .WithParameter(new TypedParameter(typeof(string), PinnedPublicKey))
                   .AsImplementedInterfaces()
                   .SingleInstance();

            // valsalia keys
            if (PlatformCompatibility.IsSupportedArchitecture())
            {
                // On unsupported architectures nothing provides these interfaces, so a component
                // that requires one cannot be resolved there.
                builder.RegisterType<ValsaLiaKeysProvider>().AsImplementedInterfaces().SingleInstance();
            }

            // wifi monitoring
            builder.RegisterType<NetworkAddressChangeNotifier>().As<INetworkAddressChangeNotifier>().SingleInstance();
            builder.RegisterType<WlanSnapshotReader>().As<IWifiSnapshotReader>().SingleInstance();
            builder.RegisterType<WiFiMonitoring>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<WiFiProfiles>().AsImplementedInterfaces().SingleInstance();

            // analytics
            builder.RegisterType<AnalyticsClient>()
                .WithParameter(new PositionalParameter(0, AnalyticsUrl))
                .WithParameter(new PositionalParameter(1, (int)TimeSpan.FromMinutes(5).TotalSeconds))
                .WithParameter(new PositionalParameter(2, (int)TimeSpan.FromMinutes(5).TotalSeconds))
                .WithParameter(new PositionalParameter(4, EntryAssemblyInfo.Title))
                .AsImplementedInterfaces().AsSelf().SingleInstance();

            // The AnalyticsClient registration above fixes positions 0, 1, 2 and 4 and leaves
            // position 3 to the container; both five-minute values arrive as 300 seconds.
            builder.RegisterType<AnalyticsClient.AnalyticsClientEventsProxy>().AsImplementedInterfaces().SingleInstance();

            // Settings tracking
            builder.RegisterType<AlwaysOnVpnEnabledChangedTracker>().AsImplementedInterfaces().SingleInstance();
            // Each tracker is one shared instance, exposed under every interface it implements.
            builder.RegisterType<IsAppStartAutoConnectEnabledChangedTracker>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<IsKillSwitchEnabledChangedTracker>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<VpnProtocolSettingChangedTracker>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThreatBlockSettingChangedTracker>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AreVpnNotificationsEnabledChangedTracker>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<IsWiFiAutoConnectEnabledChangedTracker>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AutoStartEnabledChangedTracker>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<CurrentOs>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<NetworkInformation>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<FileExistsCheckerAdapter>().AsImplementedInterfaces().SingleInstance();

            // The factory is shared; the secrets it creates are not cached here.
            builder.RegisterType<Sha256Random69BytesOAuthSecretFactory>().AsImplementedInterfaces()
                   .SingleInstance();

            // Kept in a helper so the disabler paths and their Options instance are registered
            // together.
            RegisterProtocolDisablers(builder);

            builder.RegisterType<FileExternallyManagedConfig>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ExternallyManagedConfigParser>().AsImplementedInterfaces().SingleInstance();
        }

        private void RegisterProtocolDisablers(ContainerBuilder builder)
        {
            // The Options instance captures the three marker paths once, at registration.
            builder.RegisterInstance(
                    new DisabledFromInstaller.Options(DisableOpenVpnUdpPath, DisableOpenVpnTcpPath, DisableValsaLiaPath));
            builder.RegisterType<DisabledFromInstaller>().AsImplementedInterfaces().SingleInstance();
            // Sits beside DisabledFromInstaller; both are exposed under all their interfaces.
            builder.RegisterType<DisabledBecauseOfEnvironment>().AsImplementedInterfaces().SingleInstance();
        }

        /// <summary>
        /// On Windows this is the current account's SID string, elsewhere the user name. The
        /// password therefore depends on which account runs the process, the same account whose
        /// ApplicationData holds DbPath.
        /// </summary>
        private static string GetDbPassword()
        {
            return OperatingSystem.IsWindows() ? System.Security.Principal.WindowsIdentity.GetCurrent().User.Value : Environment.UserName;
        }

        /// <summary>
        /// For example, "settings2" yields the per-user ApplicationData folder, then CalsaTra, then
        /// settings2.
        /// </summary>
        private static string GetAppLocalPath(string filename)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CalsaTra",
                                filename);
        }

        /// <summary>
        /// Same layout as GetAppLocalPath but under CommonApplicationData, which every account on
        /// the machine shares.
        /// </summary>
        private static string GetAppCommonPath(string filename)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CalsaTra",
                                filename);
        }
    }
}
