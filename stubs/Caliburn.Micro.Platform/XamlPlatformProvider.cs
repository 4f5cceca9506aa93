// Stand-in for Caliburn.Micro's WPF platform: UI thread, view loading and view closing for Caliburn.Micro.Core.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro;

/// <summary>
/// Platform services for WPF: work is sent to the dispatcher of the thread that created the
/// provider, and a screen closes through its window.
/// </summary>
internal class XamlPlatformProvider : IPlatformProvider
{
    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

    public bool InDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());

    public bool PropertyChangeNotificationsOnUIThread => true;

    public void BeginOnUIThread(Action action)
    {
        _dispatcher.BeginInvoke(action);
    }

    public Task OnUIThreadAsync(Func<Task> action)
    {
        return _dispatcher.InvokeAsync(action).Task.Unwrap();
    }

    public void OnUIThread(Action action)
    {
        if (_dispatcher.CheckAccess())
        {
            action();
        }
        else
        {
            _dispatcher.Invoke(action);
        }
    }

    public object GetFirstNonGeneratedView(object view)
    {
        return view;
    }

    public void ExecuteOnFirstLoad(object view, Action<object> handler)
    {
        if (view is not FrameworkElement element)
        {
            return;
        }

        if (element.IsLoaded)
        {
            handler(element);
            return;
        }

        RoutedEventHandler loaded = null;
        loaded = (_, _) =>
        {
            element.Loaded -= loaded;
            handler(element);
        };
        element.Loaded += loaded;
    }

    public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
    {
        if (view is not FrameworkElement element)
        {
            return;
        }

        EventHandler updated = null;
        updated = (_, _) =>
        {
            element.LayoutUpdated -= updated;
            handler(element);
        };
        element.LayoutUpdated += updated;
    }

    /// <summary>
    /// The window that is one of the screen's views is closed, with the dialog result set when one is given.
    /// </summary>
    public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
    {
        foreach (var view in views)
        {
            if (view is not Window window)
            {
                continue;
            }

            return _ =>
            {
                if (dialogResult != null)
                {
                    window.DialogResult = dialogResult;
                }
                else
                {
                    window.Close();
                }

                return Task.CompletedTask;
            };
        }

        return _ => Task.CompletedTask;
    }
}
