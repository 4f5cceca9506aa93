/*
 * Registers the app's infrastructure services with Autofac and computes the paths and web
 * addresses they use. Logging, the LiteDB repository, the events broker, the preset organization
 * reader and service-channel helpers are registered as single instances, with option objects
 * registered alongside for the types that take them. Paths are built from the roaming
 * application-data folder, the shared application-data folder and the entry assembly's directory.
 */
using System;
using System.IO;
using System.Security.Principal;
using Autofac;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Infra.Log;
using CalsaTra.Common.Infra.Repository;
using CalsaTra.Infra.AppLifeCycle;
using CalsaTra.Infra.Log;
using CalsaTra.Infra.LoginFlow.Organization;
using CalsaTra.Infra.ServiceCommunication;
using CalsaTra.Repository;
using Environment = System.Environment;

namespace CalsaTra.Boot.Modules;

internal class InfrastructureModule : Autofac.Module
{
	/// <summary>
	/// IsTestApi wins over IsPreProdApi; with neither set the production address is used. Evaluated
	/// on every access, so the flags must be set before the value is read.
	/// </summary>
	internal static string ControlPanelBaseUrl
	{
		get {
			return
				IsTestApi ? @"http://cp-staging.vendor.example" :
				IsPreProdApi ? @"https://cp-pre-prod.vendor.example" :
				@"https://cp.vendor.example"; }
	}
	internal static Uri GetHelpUri =>
		new("https://help.vendor.example/docs");
	internal static Uri GetLearnMoreUri =>
		new("https://help.vendor.example/docs/how-to-share-through-smart-remote-access");
	internal static Uri TosUri =>
		new("https://vendor.example/terms-of-service/");
	internal static Uri PrivacyPolicyUri =>
		new("https://vendor.example/privacy-policy/");
	internal static Uri HomeWebsiteUri =>
		new("https://vendor.example/");
	internal static Uri DownloadWebsiteUri =>
		new("https://vendor.example/download/windows/");
	/// <summary>
	/// The leading slash makes "/forgot-password" replace any path on the base address rather than
	/// being appended to it.
	/// </summary>
	internal static Uri PasswordResetRelativeUri =>
		new(new Uri(ControlPanelBaseUrl), "/forgot-password");
	internal static bool IsTestApi { get; set; }
	internal static bool IsPreProdApi { get; set; }

	/// <summary>
	/// Resolves to a file named "organization" beside the entry assembly.
	/// </summary>
	private string PresetOrgIdPath => Path.Combine(Path.GetDirectoryName(EntryAssemblyInfo.Location)!, "organization");
	private string DbPath => GetAppLocalPath("settings");
	private string DbPassword => GetDbPassword();
	private string LogPath => GetAppLocalPath("log");
	private string ServiceLogPath => System.IO.Path.Combine(
		Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
		"CalsaTra");

	protected override void Load(ContainerBuilder builder)
	{
		base.Load(builder);

		// Log files are capped at 3 * 1024 * 1024 = 3,145,728 bytes each, with at most 7 files
		// kept.
		builder.RegisterInstance(new SerilogInstanceProvider.Options(
			logPath: LogPath,
			fileSizeLimitBytes: 3 * 1024 * 1024,
			retainedFileCountLimit: 7)) ;
		builder.RegisterType<SerilogInstanceProvider>().AsImplementedInterfaces().SingleInstance();
		builder.RegisterType<SerilogAdapter>().AsImplementedInterfaces();

		builder.Register<Version>(ci => EntryAssemblyInfo.Version);

		// Positions 1 and 2 of the constructor get the app log folder (the directory of LogPath)
		// and the shared service log folder; other arguments are resolved from the container.
		builder.RegisterType<LogFolderOpener>()
			.WithParameter(new PositionalParameter(1, Path.GetDirectoryName(LogPath)!))
			.WithParameter(new PositionalParameter(2, ServiceLogPath))
			.AsImplementedInterfaces().SingleInstance();

		// DbPassword is read once here, while the container is being built.
		builder.RegisterInstance(new LiteDbRepository.Options(DbPath, DbPassword));
		builder.RegisterType<LiteDbRepository>().AsImplementedInterfaces().SingleInstance();

		builder.RegisterType<AppContextRepository>().AsImplementedInterfaces().SingleInstance();

		builder.RegisterType<EventsBroker>().AsImplementedInterfaces().SingleInstance();

		builder.RegisterType<PresetOrgIdFromFile>()
			.WithParameter(new TypedParameter(typeof(string), PresetOrgIdPath))
			.AsImplementedInterfaces()
			.SingleInstance();

		builder.RegisterInstance(new ServiceChannelSharedDelayQueue.Options(delay: TimeSpan.FromSeconds(5)));
		builder.RegisterType<ServiceChannelSharedDelayQueue>().AsImplementedInterfaces().SingleInstance();

		builder.RegisterType<NcpMfaTokenNotifier>().AsImplementedInterfaces().SingleInstance();

		builder.RegisterType<AppShutdownNotifier>().AsImplementedInterfaces().SingleInstance();
	}


	/// <summary>
	/// Uses the current Windows user's security identifier string, so the password differs per user
	/// account.
	/// </summary>
	private static string GetDbPassword()
		=> WindowsIdentity.GetCurrent().User!.Value;


	/// <summary>
	/// For example "settings" becomes the roaming application-data folder, then CalsaTra, then
	/// settings.
	/// </summary>
	private static string GetAppLocalPath(string filename)
		=> Path.Combine(
		Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
		"CalsaTra", filename);
}
