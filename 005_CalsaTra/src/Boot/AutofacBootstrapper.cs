using System;
using System.Collections.Generic;
using Autofac;
using Caliburn.Micro;
using CalsaTra.Common.Infra.Boot.Native;

namespace CalsaTra.Boot;

public class AutofacBootstrapper : BootstrapperBase
{
    protected static IContainer Container { get; private set; }

    protected sealed override void Configure()
    {
        var builder = new ContainerBuilder();
        ConfigureContainer(builder);
        Container = builder.Build();

        // Resolving every ILoadNativeFiles here makes them run once the container is built, before
        // any view needs them.
        Resolve<IEnumerable<ILoadNativeFiles>>();
    }

    protected sealed override object GetInstance(Type service, string key)
    {
        // When no type is given, the key holds a type name and is also the registration name.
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
        // The result is cast as IEnumerable<object>, so registrations must be reference types or
        // the cast yields null.
        return Container.Resolve(typeof(IEnumerable<>).MakeGenericType(service)) as IEnumerable<object>;
    }

    protected sealed override void BuildUp(object instance)
    {
        Container.InjectProperties(instance);
    }

    protected virtual void ConfigureContainer(ContainerBuilder builder)
    {
    }

    protected override void OnExit(object sender, EventArgs e)
    {
        // Container may be null if Configure never ran.
        Container?.Dispose();
    }

    public static T Resolve<T>()
    {
        return Container.Resolve<T>();
    }
}
