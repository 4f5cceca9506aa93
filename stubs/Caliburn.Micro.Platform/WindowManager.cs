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
/// Shows a view model in its located and bound view, a window; the view model is activated with
/// the window and closed with it.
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

    private static async Task<Window> CreateWindowAsync(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
    {
        var view = ViewLocator.LocateForModel(rootModel, null, context);
        var window = (Window)view;

        if (isDialog)
        {
            var owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            if (owner != null)
            {
                window.Owner = owner;
            }
        }

        // Bound after the owner is set, so an owner the view model sets when its view attaches wins.
        ViewModelBinder.Bind(rootModel, view, context);

        if (rootModel is IHaveDisplayName)
        {
            window.SetBinding(Window.TitleProperty, new Binding(nameof(IHaveDisplayName.DisplayName)));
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
    /// (IGuardClose) and then closes it (IDeactivate).
    /// </summary>
    private sealed class WindowConductor
    {
        private readonly object _model;
        private readonly Window _window;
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

            if (_model is IDeactivate)
            {
                _window.Closed += Closed;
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
            await ((IDeactivate)_model).DeactivateAsync(true);
        }

        private async void Closing(object sender, CancelEventArgs e)
        {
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
