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
    private bool _isInitialized;

    protected Application Application { get; private set; }

    /// <summary>
    /// Runs once: sets the WPF platform provider, hooks Application.Current's Startup and Exit,
    /// calls Configure and points IoC at GetInstance, GetAllInstances and BuildUp.
    /// </summary>
    public void Initialize()
    {
        if (_isInitialized)
        {
            return;
        }

        _isInitialized = true;
        PlatformProvider.Current = new XamlPlatformProvider();

        Application = Application.Current;
        if (Application != null)
        {
            Application.Startup += OnStartup;
            Application.Exit += OnExit;
        }

        Configure();
        IoC.GetInstance = GetInstance;
        IoC.GetAllInstances = GetAllInstances;
        IoC.BuildUp = BuildUp;
    }

    protected virtual void Configure()
    {
    }

    protected virtual object GetInstance(Type service, string key)
    {
        return Activator.CreateInstance(service);
    }

    protected virtual IEnumerable<object> GetAllInstances(Type service)
    {
        return new[] { Activator.CreateInstance(service) };
    }

    protected virtual void BuildUp(object instance)
    {
    }

    protected virtual void OnStartup(object sender, StartupEventArgs e)
    {
    }

    protected virtual void OnExit(object sender, EventArgs e)
    {
    }
}
