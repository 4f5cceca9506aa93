// Stand-in for Caliburn.Micro's WPF platform: shows view models in windows and keeps screen and window in step.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro;

/// <summary>
/// Shows a view model in the window of its located and bound view (a view that is not a window is
/// put in a new one); the view model is activated with the window and closed with it.
/// </summary>
public class WindowManager : IWindowManager
{
    public async Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
    {
        var window = await CreateWindowAsync(rootModel, true, context, settings);
        return window.ShowDialog();
    }

    public async Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
    {
        var window = await CreateWindowAsync(rootModel, false, context, settings);
        window.Show();
    }

    protected virtual async Task<Window> CreateWindowAsync(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
    {
        var view = ViewLocator.LocateForModel(rootModel, null, context);
        ViewModelBinder.Bind(rootModel, view, context);
        var window = view as Window ?? new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };

        if (isDialog && window.Owner == null)
        {
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w != window);
            if (owner != null)
            {
                window.Owner = owner;
            }
        }

        if (rootModel is IHaveDisplayName && !BindingOperations.IsDataBound(window, Window.TitleProperty))
        {
            window.SetBinding(Window.TitleProperty, new Binding(nameof(IHaveDisplayName.DisplayName)) { Mode = BindingMode.TwoWay });
        }

        foreach (var setting in settings ?? new Dictionary<string, object>())
        {
            window.GetType().GetProperty(setting.Key)?.SetValue(window, setting.Value);
        }

        await new WindowConductor(rootModel, window).InitialiseAsync();
        return window;
    }

    /// <summary>
    /// Activates the view model when its window opens; closing the window asks the view model
    /// (IGuardClose) and then closes it (IDeactivate), and closing the view model closes the window.
    /// </summary>
    private sealed class WindowConductor
    {
        private readonly object _model;
        private readonly Window _window;
        private bool _deactivatingFromView;
        private bool _deactivateFromViewModel;
        private bool _actuallyClosing;

        public WindowConductor(object model, Window window)
        {
            _model = model;
            _window = window;
        }

        public async Task InitialiseAsync()
        {
            if (_model is IActivate activator)
            {
                await activator.ActivateAsync();
            }

            if (_model is IDeactivate deactivatable)
            {
                _window.Closed += Closed;
                deactivatable.Deactivated += Deactivated;
            }

            if (_model is IGuardClose)
            {
                _window.Closing += Closing;
            }
        }

        private async void Closed(object sender, EventArgs e)
        {
            _window.Closed -= Closed;
            _window.Closing -= Closing;
            if (_deactivateFromViewModel)
            {
                return;
            }

            _deactivatingFromView = true;
            await ((IDeactivate)_model).DeactivateAsync(true);
            _deactivatingFromView = false;
        }

        private Task Deactivated(object sender, DeactivationEventArgs e)
        {
            if (!e.WasClosed)
            {
                return Task.CompletedTask;
            }

            ((IDeactivate)_model).Deactivated -= Deactivated;
            if (_deactivatingFromView)
            {
                return Task.CompletedTask;
            }

            _deactivateFromViewModel = true;
            _actuallyClosing = true;
            _window.Close();
            _actuallyClosing = false;
            _deactivateFromViewModel = false;
            return Task.CompletedTask;
        }

        private async void Closing(object sender, CancelEventArgs e)
        {
            if (e.Cancel)
            {
                return;
            }

            if (_actuallyClosing)
            {
                _actuallyClosing = false;
                return;
            }

            // The close waits for the view model's answer; a dialog keeps the result it was closed with.
            var dialogResult = _window.DialogResult;
            e.Cancel = true;
            await Task.Yield();
            if (!await ((IGuardClose)_model).CanCloseAsync())
            {
                return;
            }

            _actuallyClosing = true;
            if (dialogResult == null)
            {
                _window.Close();
            }
            else
            {
                _window.DialogResult = dialogResult;
            }
        }
    }
}
