/*
 * Hosts the settings window as a conductor over the injected settings screens and activates the
 * first screen when the window opens. It saves the window's size, maximized flag and position
 * through the app repository whenever they change. GetInitialWindowSettings reads that saved state
 * back into Width, Height, Left and Top values, and moves the window to a fallback spot when the
 * saved corner is off every monitor. Closing normally publishes a GoToMainCmd. ForceClose sets a
 * shared flag that makes CanCloseAsync skip that path.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DalnoTro.Utils;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain2.User;
using CalsaTra.General;
using CalsaTra.General.Screens;
using CalsaTra.Repository;

namespace CalsaTra.Settings
{
  public class SettingsWindowViewModel : B2BConductor, IOnlyOneActiveWindow
  {
    private readonly Domain.Analytics.IAnalytics _analytics;
    private readonly IAppContextRepository _appRepository;
    private readonly IUser _user;
    /// <summary>
    /// Starts as WindowState.Normal, the enum's zero value, and only GetInitialWindowSettings
    /// changes it, so InitialWindowState reflects saved state only after that call.
    /// </summary>
    private WindowState _initialWindowState;
    /// <summary>
    /// True only while ForceClose awaits TryCloseAsync, so CanCloseAsync returns at once without
    /// logging, the base check or the navigation publish.
    /// </summary>
    private bool _isForceClosing;

    public OnlyOneActiveWindowType Type => OnlyOneActiveWindowType.Settings;
    public IEnumerable<SettingsScreen> Items { get; }
    public WindowState InitialWindowState { get { return _initialWindowState; } }

    public SettingsWindowViewModel(Common.Domain.Events.IEvents events, IEnumerable<SettingsScreen> settingsScreens, Common.Domain.Log.ILog log,
      Domain.Analytics.IAnalytics analytics, IAppContextRepository appRepository, IUser user) : base(events, log)
    {
      // Copying into a list enumerates the injected sequence once, so later reads such as
      // Items.First() see the same screen instances.
      var items = new List<SettingsScreen>();
      items.AddRange(settingsScreens);
      Items = items;
      _analytics = analytics;
      _appRepository = appRepository;
      _user = user;
    }

    public override async Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
    {
      if (_isForceClosing)
      {
        return true;
      }

      Log.Info("User: Close window");

      // When the base conductor declines, the close is cancelled before any navigation command is
      // sent.
      if (!await base.CanCloseAsync(cancellationToken))
      {
        return false;
      }

      // Handler exceptions are ignored, so a failing handler of this command does not stop the
      // window from closing.
      await Events.Publish(new Shell.GoToMainCmd(), ignoreExceptions: true);

      return true;
    }

    public async Task ForceClose()
    {
      // An inactive window has nothing to close, and the flag is left untouched.
      if (IsActive == false)
        return;

      _isForceClosing = true;
      await TryCloseAsync();
      _isForceClosing = false;
    }

    public async Task SizeChanged(SizeChangedEventArgs e)
    {
      // Only Normal-state sizes are stored, so maximizing or minimizing never overwrites the
      // remembered restore size.
      if (e.Source is Window window && window.WindowState == WindowState.Normal)
        await _appRepository.UpsertProperty<SettingsWindowState, Size>(s => s.Size, e.NewSize);
    }

    public async Task StateChanged(Window sender)
    {
      // Minimized is skipped, so minimizing keeps whatever maximized flag was last stored.
      if (sender.WindowState == WindowState.Maximized || sender.WindowState == WindowState.Normal)
        await _appRepository.UpsertProperty<SettingsWindowState, bool>(s => s.IsMaximized, sender.WindowState == WindowState.Maximized);
    }

    public async Task LocationChanged(Window sender)
    {
      // Position is stored on every move, in any window state.
      await _appRepository.UpsertProperty<SettingsWindowState, Point>(s => s.Location, new Point(sender.Left, sender.Top));
    }

    public async Task<ExpandoObject> GetInitialWindowSettings()
    {
      var settings = (await _appRepository.Get<SettingsWindowState>()).IfNull(new());

      if (settings.IsMaximized)
        _initialWindowState = WindowState.Maximized;

      dynamic windowSettings = new ExpandoObject();
      windowSettings.Width = settings.Size.Width;
      windowSettings.Height = settings.Size.Height;
      // Only the top-left corner is tested, so a window whose corner is visible but whose body
      // runs off screen keeps its saved place.
      if (CheckIfCoordsOnScreen(settings.Location.X, settings.Location.Y))
      {
        windowSettings.Left = settings.Location.X;
        windowSettings.Top = settings.Location.Y;
      }
      else
      {
        // Example: a 1920 primary screen and a stored width of 800 give Left 1020. A stored width
        // of 1900 gives -80, which is clamped to 0.
        windowSettings.Left = Math.Max(0, SystemParameters.PrimaryScreenWidth - settings.Size.Width - 100); // x - width - padding
        windowSettings.Top = 0;
      }
      return windowSettings;
    }

    protected override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
      _analytics.Log(new Domain.Analytics.Requests.ShowPreferencesScreen());

      // Throws if no settings screens were injected. The first injected screen is the one shown on
      // open.
      await ActivateItemAsync(Items.First(), cancellationToken);
      await base.OnActivateAsync(cancellationToken);
    }

    /// <summary>
    /// Being async void, the caller returns at once, and base.OnViewReady runs only after the
    /// remote settings refresh completes.
    /// </summary>
    protected override async void OnViewReady(object view)
    {
      await _user.RefreshRemoteSettings();
      base.OnViewReady(view);
    }

    private static bool CheckIfCoordsOnScreen(double left, double top)
    {
      // The virtual screen covers all monitors, and the bounds are half-open. With
      // VirtualScreenLeft -1920 and width 3840, x = -1920 is on screen and x = 1920 is not.
      return left >= SystemParameters.VirtualScreenLeft
        && left < SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth
        && top >= SystemParameters.VirtualScreenTop
        && top < SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight;
    }
  }
}
