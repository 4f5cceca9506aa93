/*
 * Shows view models as modal dialogs through the window manager and tracks which ones are open, so
 * a dialog equal to one already open is logged and refused. When a dialog's view attaches, the
 * window gets an owner, and a LoadingView owner is replaced by the last usable application window.
 * The window also gets one-shot handlers that activate it after its first render and activate its
 * owner when it closes. Deactivation removes the dialog from the open list and logs it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using JetBrains.Annotations;
using CalsaTra.Common.Domain.Log;
using ILog = CalsaTra.Common.Domain.Log.ILog;
using CalsaTra.General;
using CalsaTra.Loading;
using DalnoTro.Utils;
using CalsaTra.General.Screens;

namespace CalsaTra.Dialogs;

[UsedImplicitly]
public class Dialogs : IDialogs
{
    private readonly IWindowManager _windowManager;
    private readonly ILog _log;
    /// <summary>
    /// Dialogs currently shown; an entry is removed when its screen deactivates.
    /// </summary>
    private readonly System.Collections.Generic.List<Screen> _openDialogs =
        new System.Collections.Generic.List<Screen>();

    public Dialogs(IWindowManager windowManager, ILog log)
    {
        _windowManager = windowManager;
        _log = log;
    }

    public async Task<bool?> Show<T>(T dialogVm)
        where T : Screen, IOverrideToString, IEquatable<T>
    {
        // Null here means the dialog was never shown, as distinct from a dialog result.
        if (_openDialogs.Contains(dialogVm))
        {
            _log.Warn($"Not showing a duplicate dialog: {dialogVm}");
            return null;
        }

        // Removing before adding keeps a single subscription even when the same instance is shown
        // again.
        dialogVm.ViewAttached -= OnViewAttached;
        dialogVm.ViewAttached += OnViewAttached;
        _openDialogs.Add(dialogVm);
        dialogVm.Deactivated += OnDialogDeactivated;
        // Yields once, so the rest runs as a continuation instead of synchronously inside the
        // caller.
        await Task.Yield();
        return await _windowManager.ShowDialogAsync(dialogVm);
    }

    private Task OnDialogDeactivated(object sender, DeactivationEventArgs e)
    {
        return SyncTask.Run(() =>
        {
            if (sender is not Screen vm)
            {
                return;
            }

            vm.Deactivated -= OnDialogDeactivated;
            _openDialogs.Remove(vm);
            _log.Info($"User: answered dialog: {(sender as IOverrideToString)?.ToString() ?? sender}");
        });
    }

    private static void OnViewAttached(object sender, ViewAttachedEventArgs args)
    {
        if (args.View is not Window window)
        {
            return;
        }

        if (window.Owner is LoadingView)
        {
            window.Owner = null;
        }

        if (window.Owner == null)
        {
            // Picks the most recent window other than this one that passes IsUsableOwner; the
            // owner stays null if there is none or no Application exists.
            window.Owner = Application.Current?.Windows
                .OfType<Window>() 
                .LastOrDefault(x => x != window && IsUsableOwner(x));
        }

        window.ContentRendered -= OnWindowContentRendered;
        window.ContentRendered += OnWindowContentRendered;
        window.Closed -= OnWindowClosed;
        window.Closed += OnWindowClosed;

        if (sender is Screen vm)
        {
            vm.ViewAttached -= OnViewAttached;
        }
    }

    /// <summary>
    /// A usable owner is a window that is not a LoadingView, whose DataContext implements
    /// IOnlyOneActiveWindow, and that has a presentation source.
    /// </summary>
    private static bool IsUsableOwner(Window w)
    {
        return w is not LoadingView
               && w.DataContext is IOnlyOneActiveWindow
               && PresentationSource.FromVisual(w) != null;
    }
        
    private static void OnWindowContentRendered(object sender, EventArgs args)
    {
        if (sender is not Window window)
        {
            return;
        }

        // HACK - Prefer active window over a new dialog (will be shown behind)
        window.Activate();
        window.ContentRendered -= OnWindowContentRendered;
    }
        
    private static void OnWindowClosed(object sender, EventArgs e)
    {
        if (sender is not Window window || window.Owner is not { } owner)
        {
            return;
        }
            
        // Window should be active when one of owned is closed. This is needed because MFA dialog
        // is modal above current window
        owner.Activate();
        window.Closed -= OnWindowClosed;
    }
}
