// Stand-in for Caliburn.Micro's WPF platform: shows view models in windows.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Caliburn.Micro;

/// <summary>
/// Shows a view model in its view's window, as a window or as a modal dialog.
/// </summary>
public interface IWindowManager
{
    /// <summary>
    /// Shows the dialog and completes with its result once it closes.
    /// </summary>
    Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);

    /// <summary>
    /// Shows the window and completes once it is shown; settings are set on the window's
    /// properties of the same names.
    /// </summary>
    Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
}
