/*
 * Code-behind that forwards the view model's AnnouncementRequested texts to AutomationAnnouncer
 * with the hosting window. It subscribes on Loaded and detaches on Unloaded, reading DataContext
 * each time.
 */
using System.Windows.Controls;
using CalsaTra.AttachedProperties;
using CalsaTra.Domain2.Settings.SmartAccess;
using System.Windows;

namespace CalsaTra.Settings;

public partial class SmartAccessSettingsView : UserControl
{
  public SmartAccessSettingsView()
  {
    InitializeComponent();
    Loaded += OnLoaded;
    Unloaded += OnUnloaded;
  }

  private void OnLoaded(object sender, RoutedEventArgs e)
  {
    if (DataContext is SmartAccessSettingsViewModel vm)
    {
      vm.AnnouncementRequested += OnAnnouncementRequested;
    }
  }

  private void OnUnloaded(object sender, RoutedEventArgs e)
  {
    if (DataContext is SmartAccessSettingsViewModel vm)
    {
      // Detaching stops the view model's event from keeping this view referenced after it leaves
      // the visual tree, and pairs with the Loaded subscription so a reload does not add a second
      // handler.
      vm.AnnouncementRequested -= OnAnnouncementRequested;
    }
  }

  private void OnAnnouncementRequested(object sender, string text)
  {
    AutomationAnnouncer.Announce(Window.GetWindow(this), text);
  }
}
