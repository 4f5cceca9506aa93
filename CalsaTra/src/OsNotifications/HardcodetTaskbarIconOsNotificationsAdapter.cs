using System.Drawing;
using Caliburn.Micro;
using Hardcodet.Wpf.TaskbarNotification;

namespace CalsaTra.OsNotifications;

// This implementation of adapter uses Hardcodet TaskBarIcon to show notification.
// TaskBarIcon is taken from TrayIconViewModel
public class HardcodetTaskbarIconOsNotificationsAdapter : OsNotifications.IOsNotificationsAdapter
{
    /// <summary>
    /// The tray icon is taken from this view model's view, so balloons share the tray icon's
    /// lifetime.
    /// </summary>
    private readonly TrayIcon.TrayIconViewModel _trayIconViewModel;

    public HardcodetTaskbarIconOsNotificationsAdapter(TrayIcon.TrayIconViewModel trayIconViewModel)
    {
        _trayIconViewModel = trayIconViewModel;
    }

    public void Show(string title, string message, Icon customIcon)
    {
        // The final argument asks for the large icon variant to be drawn in the balloon.
        GetTaskBarIcon().ShowBalloonTip(title, message, customIcon, true);
    }

    private TaskbarIcon GetTaskBarIcon()
    {
        // If cache is empty for particular view - create in our new instance and map it in cache!
        object view = _trayIconViewModel.GetView();
        // A view model that has no view yet gets one created and bound here; the cast throws if
        // the located view is not a TaskbarIcon.
        TaskbarIcon? taskbarIcon = (TaskbarIcon?)view ?? (TaskbarIcon)CreateAndBindView(_trayIconViewModel);

        return taskbarIcon;
    }


    //Compile of implementation for LocateView and Bind from ViewModelBindingBehavior.cs
    private static object CreateAndBindView(object viewModel)
    {
        // Locates and binds the view the same way Caliburn.Micro does on attach, so the tray icon
        // behaves as if shown normally.
        var view = ViewLocator.LocateForModel(viewModel, null, null);
        ViewModelBinder.Bind(viewModel, view, null);

        return view;
    }
}
