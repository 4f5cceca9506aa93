/*
 * Code-behind for the auto-connect settings panel. Add and remove clicks for trusted Wi-Fi
 * networks are forwarded to the view model in the DataContext. A screen-reader announcement that
 * names the action and the panel follows each one.
 */
using System.Windows;
using System.Windows.Controls;
using CalsaTra.AttachedProperties;
using CalsaTra.Resources;

namespace CalsaTra.Settings;

public partial class AutoConnectSettingsView : UserControl
{
    public AutoConnectSettingsView()
    {
        InitializeComponent();
    }

    private void OnAddWiFiToTrustedClick(object sender, RoutedEventArgs e)
    {
        (DataContext as AutoConnectSettingsViewModel)?.AddWiFiToTrustedList(CurrentWiFiName.Text);
        // The announcement is made even when the DataContext is not the expected view model,
        // because the call above is null-conditional.
        AnnounceWithPanelContext(string.Format(Texts.AccessibilityWiFiAddedToTrustedListAnnouncement, CurrentWiFiName.Text));
    }

    private void OnRemoveTrustedWiFiClick(object sender, RoutedEventArgs e)
    {
        // The entry to remove comes from the clicked element's own DataContext, that is, the list
        // row's item. Any other sender is ignored.
        if (sender is not FrameworkElement { DataContext: TrustedWiFiEntry entry })
        {
            return;
        }

        (DataContext as AutoConnectSettingsViewModel)?.RemoveFromTrustedList(entry);
        AnnounceWithPanelContext(string.Format(Texts.AccessibilityWiFiRemovedFromTrustedListAnnouncement, entry.Ssid));

        // After removal, focus is handed to the settings window's active item, if the host window
        // is a settings window.
        if (Window.GetWindow(this) is SettingsWindowView window)
        {
            window.FocusActiveItem();
        }
    }

    private void AnnounceWithPanelContext(string actionText)
    {
        // Builds the spoken text as the action, a period, then the app title, the panel title and
        // the settings window title, separated by spaces.
        AutomationAnnouncer.Announce(Window.GetWindow(this), actionText + ". " + Texts.AppTitle + " " + Texts.AutoConnectSettingsTitle + " " + Texts.SettingsWindowTitle);
    }
}
