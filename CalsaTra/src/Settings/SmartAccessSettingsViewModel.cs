/*
 * Settings screen for a smart access device name. It shows the current SmartAccessInfo, edits the
 * name through an input dialog, and copies the FQDN to the clipboard with retries, raising
 * accessibility announcements around the copy. Three event handlers keep it in sync. One replaces
 * the info. The other two update one flag each and then recompute IsVisible, which becomes true
 * only when the organization setting and at least one gateway both enable smart access.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Dialogs;
using CalsaTra.Domain;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain2.Exceptions;
using CalsaTra.Domain2.Gateways;
using CalsaTra.Domain2.Settings.SmartAccess;
using CalsaTra.Localization;
using CalsaTra.Resources;

namespace CalsaTra.Settings;

public class SmartAccessSettingsViewModel : SettingsScreen,
  IListen<SmartAccessDnsNameChangedEvent>,
  IListen<GatewaysChangedEvent>,
  IListen<SmartAccessRemoteSettingChangedEvent>
{
  private readonly ISmartAccessOnlineSettings _smartAccessOnlineSettings;
  private readonly IDialogs _dialogs;
  private readonly Retry _copyToClipboardRetry;
  /// <summary>
  /// Both flags start false, so the screen stays hidden until both kinds of event have reported
  /// enabled.
  /// </summary>
  private bool _isSmartAccessEnabledForOrganization;
  private bool _hasAnyGatewaySmartAccessEnabled;

  public event EventHandler<string> AnnouncementRequested;

  public SmartAccessSettingsViewModel(
    IEvents events,
    ILog log,
    IAnalytics analytics,
    ISmartAccessOnlineSettings smartAccessOnlineSettings,
    IDialogs dialogs) : base(events, log, analytics)
  {
    DisplayName = Texts.SmartAccessSettingsTitle;
    _smartAccessOnlineSettings = smartAccessOnlineSettings;
    _dialogs = dialogs;

    // Clipboard.SetText throws COMException, a subclass of ExternalException, when the clipboard
    // is held elsewhere. This retries up to 10 times, 100 ms apart, and logs warnings.
    _copyToClipboardRetry = new Retry()
      .SetNumOfRetries(10)
      .SetSleepInBetween(TimeSpan.FromMilliseconds(100))
      .RetryOn(ex => ex is System.Runtime.InteropServices.ExternalException)
      .WithLog(log.Warn);
  }

  public SmartAccessInfo SmartAccessInfo
  {
    get => _smartAccessInfo;
    private set => Set(ref _smartAccessInfo, value);
  }
  private SmartAccessInfo _smartAccessInfo;

  public async void SetDnsName()
  {
    // The dialog title depends on whether a name already exists. The input is prefilled and
    // formatted in lowercase, then validated by IsValidDnsName.
    await _dialogs.Show(new InputDialogViewModel(
      primaryButtonText: () => Texts.ButtonSave,
      primaryButtonAction: async inputText =>
      {
        // Returns an empty string on success and a message for each caught failure type. Any other
        // exception propagates out of the action.
        try
        {
          await _smartAccessOnlineSettings.Overwrite(inputText);
          return string.Empty;
        }
        catch (RemoteErrorException e)
        {
          return e.GetTranslatedMessage();
        }
        catch (DomainException)
        {
          return Texts.FailedToSetSmartAccessDns;
        }
      },
      title: String.IsNullOrEmpty(_smartAccessInfo?.SmartAccessName)
        ? (Expression<Func<string>>)(() => Texts.SmartAccessSetDeviceNameTitle)
        : (Expression<Func<string>>)(() => Texts.SmartAccessChangeDeviceNameTitle),
      inputLabel: () => Texts.SmartAccessSettingsDeviceNameLabel,
      inputInitialValue: SmartAccessInfo?.SmartAccessName?.ToLower(),
      clientValidationCheck: text => IsValidDnsName(text) ? string.Empty : Texts.SmartAccessInvalidDnsError,
      inputFormat: i => i?.ToLower()
    ));
  }

  public Task Handle(SmartAccessDnsNameChangedEvent e)
  {
    return SyncTask.Run(() => SmartAccessInfo = (SmartAccessInfo)e.NewValue);
  }

  public Task Handle(GatewaysChangedEvent e)
  {
    return UpdateIsVisibleInMenu(() =>
    {
      // An empty gateway list yields false, which hides the screen.
      _hasAnyGatewaySmartAccessEnabled = e.GatewaysOrderedByName.Any(g => g.IsSmartAccessEnabled);
    });
  }

  public Task Handle(SmartAccessRemoteSettingChangedEvent e)
  {
    return UpdateIsVisibleInMenu(() =>
    {
      _isSmartAccessEnabledForOrganization = e.IsSmartAccessEnabled;
    });
  }

  public async void CopyToClipboard()
  {
    // The first announcement is raised before the copy so screen readers report progress. A null
    // FQDN copies an empty string.
    AnnouncementRequested?.Invoke(this, Texts.AccessibilityCopyingDeviceName);
    // The lambda returns true on success, and false is passed as the fallback value that selects
    // the failure announcement.
    var isSuccess = await _copyToClipboardRetry.FallbackIfAllFail(async () =>
    {
      Clipboard.SetText(SmartAccessInfo?.SmartAccessFqdn ?? string.Empty);
      return true;
    }, false);

    AnnouncementRequested?.Invoke(this, isSuccess ? Texts.AccessibilityDeviceNameCopiedAnnouncement : Texts.AccessibilityDeviceNameCopyFailedAnnouncement);
  }

  private bool IsValidDnsName(string value)
  {
    // Null passes, so this check never rejects absent input by itself.
    if (value == null)
      return true;

    // "office2" passes. "Office" fails because of the uppercase letter, and 33 characters fails on
    // length. Char.IsDigit also accepts non-Latin Unicode digits.
    return value.Length <= 32 && value.All(IsLatinLetterOrNumber);
  }

  private bool IsLatinLetterOrNumber(char c) => (c >= 'a' && c <= 'z') || Char.IsDigit(c);

  private Task UpdateIsVisibleInMenu(Action action) => SyncTask.Run(() =>
  {
    action.Invoke();
    // Recomputed after every flag update, so the order in which the two events arrive does not
    // matter.
    IsVisible = _isSmartAccessEnabledForOrganization && _hasAnyGatewaySmartAccessEnabled;
  });
}
