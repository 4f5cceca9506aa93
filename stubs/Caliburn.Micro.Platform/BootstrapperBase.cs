// Stand-in for Caliburn.Micro's WPF platform: the application's start-up and container hooks.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Caliburn.Micro;

/// <summary>
/// Ties the running WPF application to Caliburn.Micro: configures the container, routes IoC to it
/// and hands on the application's start-up and exit.
/// </summary>
public abstract class BootstrapperBase
{
    /// <summary>
    /// Sets the WPF platform provider, hooks Application.Current's Startup and Exit,
    /// calls Configure and points IoC at GetInstance, GetAllInstances and BuildUp.
    /// </summary>
    public void Initialize()
    {
        PlatformProvider.Current = new XamlPlatformProvider();
        Application.Current.Startup += OnStartup;
        Application.Current.Exit += OnExit;

        Configure();
        IoC.GetInstance = GetInstance;
        IoC.GetAllInstances = GetAllInstances;
        IoC.BuildUp = BuildUp;
    }

    protected abstract void Configure();

    protected abstract object GetInstance(Type service, string key);

    protected abstract IEnumerable<object> GetAllInstances(Type service);

    protected abstract void BuildUp(object instance);

    protected abstract void OnStartup(object sender, StartupEventArgs e);

    protected abstract void OnExit(object sender, EventArgs e);
}
