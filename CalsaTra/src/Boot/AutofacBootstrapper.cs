/*
 * Wires Caliburn.Micro to an Autofac container and runs the app's start and exit sequence.
 * Configure builds the container once, and the static Resolve and the overridden lookups read from
 * it, so nothing resolves before Initialize in the constructor has run. OnStartup lets only the
 * first copy go on to subscribe bring-to-front signals, set the culture, run initializers and open
 * loading. OnExit notifies the service and releases resources only for that copy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Autofac;
using Caliburn.Micro;
using CalsaTra.Boot.DbMigrationToService;
using CalsaTra.Boot.Modules;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Infra.Boot.Modules;
using CalsaTra.Common.Infra.Boot.Native;
using CalsaTra.Common.Infra.BugReports;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Domain2.Shutdown;
using CalsaTra.Localization;
using CalsaTra.Shell;
using ILog = CalsaTra.Common.Domain.Log.ILog;

namespace CalsaTra.Boot;

public class AutofacBootstrapper : BootstrapperBase
{
    protected static IContainer Container { get; private set; }

    // Only the copy that passed the single-instance check tells the service on exit that it is
    // shutting down and releases its resources.
    private bool _isFirstInstance;

    public AutofacBootstrapper()
    {
        Initialize();
    }

    protected sealed override void Configure()
    {
        var builder = new ContainerBuilder();
        ConfigureContainer(builder);
        Container = builder.Build();

        // Resolved only so each ILoadNativeFiles implementation is built right after the
        // container, before any other service is used.
        Resolve<IEnumerable<ILoadNativeFiles>>();
    }

    protected sealed override object GetInstance(Type service, string key)
    {
        // With no service type, the key is read as a type name and also used as the registration
        // name.
        if (service == null && !string.IsNullOrEmpty(key))
        {
            var type = Type.GetType(key);
            return Container.ResolveNamed(key, type);
        }

        if (!string.IsNullOrEmpty(key))
        {
            return Container.ResolveNamed(key, service);
        }

        return Container.Resolve(service);
    }

    protected sealed override IEnumerable<object> GetAllInstances(Type service)
    {
        // Autofac hands back an array of the service type, which the as-cast exposes as
        // IEnumerable<object>.
        return Container.Resolve(typeof(IEnumerable<>).MakeGenericType(service)) as IEnumerable<object>;
    }

    protected sealed override void BuildUp(object instance)
    {
        Container.InjectProperties(instance);
    }

    protected virtual void ConfigureContainer(ContainerBuilder builder)
    {
        builder.RegisterModule(new EventAggregationAutoSubscriptionModule())
            .RegisterModule(new LogWireModule())
            .RegisterModule(new InfrastructureModule())
            .RegisterModule(new UiModule());
        builder.RegisterType<WindowManager>().As<IWindowManager>().SingleInstance();
    }

    /// <summary>
    /// A second copy brings the first one to front, sends its sign-in link's exchange token to the
    /// service (SetExchangeTokenCmd) and exits; the first one starts its pipe server and opens the
    /// loading window.
    /// </summary>
    protected override async void OnStartup(object sender, StartupEventArgs e)
    {
        BugSnag.Init();

        var log = Resolve<ILog>();
        log.Init(nameof(AutofacBootstrapper));
        if (!AppSingleInstance.EnsureSingleInstance(
                ex => log.Error(exception: ex),
                Resolve<IMfaTokenNotifier>(),
                out var failedBecauseAnotherUser))
        {
            log.Info($"Another copy is running (held by another user: {failedBecauseAnotherUser})");
            Application.Current.Shutdown();
            return;
        }

        _isFirstInstance = true;

        var events = Resolve<IEvents>();
        // Subscribed only after the check passed; a signal raised before this line finds no
        // handler and is lost.
        AppSingleInstance.BringToFront += (_, _) => events.Publish(new ShowAppCmd());

        var culture = await Resolve<ICulture>().GetCurrentCulture();
        CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentUICulture = culture;

        // Resolving these collections constructs every listener and eagerly needed service before
        // initialization starts.
        Resolve<IEnumerable<INeedToBeResolved>>();
        Resolve<IEnumerable<IListen>>();
        var inits = Resolve<IEnumerable<IInitAsync>>().ToList();
        // Inits not flagged are started without waiting and their tasks dropped; flagged ones are
        // awaited together before the loading command.
        inits.Where(i => !i.InitMustBeAwaitedBeforeAppStart).ToList().ForEach(i => i.Init());
        await Task.WhenAll(inits.Where(i => i.InitMustBeAwaitedBeforeAppStart).Select(i => i.Init()));

        await events.Publish(new GoToLoadingCmd());
        Resolve<IDbMigrateToService>().NotifyReady();
    }

    protected override void OnExit(object sender, EventArgs e)
    {
        // A copy that shut down at the check never set this flag, so it skips the service notice
        // and release.
        if (_isFirstInstance)
        {
            Resolve<IAppShutdownNotifier>().NotifyAndWait();
            Resolve<IAppDisposer>().ReleaseResources();
        }

        Container?.Dispose();
    }

    public static T Resolve<T>()
    {
        return Container.Resolve<T>();
    }
}
