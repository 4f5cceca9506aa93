 /*
  * Backs the auto-connect settings screen by mirroring settings state received as events into
  * bindable properties and turning user actions into calls on the setting services. The toggles
  * and trusted-network edits never change the displayed values themselves; the new state comes
  * back through the matching Handle method, which sets the property and raises change
  * notifications. Failed writes surface as DomainException, which is either swallowed or answered
  * by re-raising a notification or restoring the previous value. Gateways arrive as a grouped list
  * headed by a synthetic nearest-gateway entry, and the trusted Wi-Fi list combines remotely
  * supplied SSIDs with locally stored ones.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain2.Gateways;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Domain2.Settings.AlwaysOnVpn;
using CalsaTra.Domain2.Settings.AutoConnect;
using CalsaTra.Domain2.Settings.TrustedNetworks;
using CalsaTra.Domain2.User;
using CalsaTra.General;
using CalsaTra.Resources;
using DalnoTro.Utils;

namespace CalsaTra.Settings
{
    public class AutoConnectSettingsViewModel : SettingsScreen,
                                                IListen<GatewaysChangedEvent>,
                                                IListen<IsAppStartAutoConnectEnabledChangedEvent>,
                                                IListen<IsWiFiAutoConnectEnabledChangedEvent>,
                                                IListen<AutoConnectToGatewayChangedEvent>,
                                                IListen<AutoConnectTrustedNetworksChangedEvent>,
                                                IListen<UserLoggedOutEvent>,
                                                IListen<WiFiChangedEvent>,
                                                IListen<UserServicesChangedEvent>,
                                                IListen<AlwaysOnVpnEnabledChangedEvent>
    {
        private readonly ITrustedNetworksSetting _trustedNetworksSetting;
        private readonly IIsAppStartAutoConnectEnabledSetting _isAppStartAutoConnectEnabledSetting;
        private readonly IIsWiFiAutoConnectEnabledSetting _isWiFiAutoConnectEnabledSetting;
        private readonly IAutoConnectToGatewaySetting _autoConnectToGatewaySetting;

        private bool _isAutoConnectEditable;
        private bool _isAppAutoConnectEnabled;
        private bool _isWiFiAutoConnectEnabled;
        private bool _isAlwaysOnVpnEnabled;
        private List<Gateway> _gateways;
        private Gateway _autoConnectGateway;
        private bool _isCurrentWiFiTrusted;
        private bool _isVpnServiceActive;
        private bool _isWiFiEditable;
        /// <summary>
        /// Synthetic first entry of Gateways standing for no fixed gateway: selecting it writes
        /// Option.None to the setting, and a setting value that is present but null maps back to
        /// it.
        /// </summary>
        private readonly Gateway _nearestGatewayEntry =
            new Gateway(0,
                        "NearestGateway",
                        Option<string>.None,
                        Texts.NearestGateway,
                        GatewayType.Private,
                        false,
                        false);
        /// <summary>
        /// SSIDs supplied as remote by the trusted-networks event; they are displayed but never
        /// removable, and any entry here makes HasForcedSettings true.
        /// </summary>
        private List<string> _remoteWiFiSsids = new List<string>();
        private string _currentWiFiName = string.Empty;
        private List<TrustedWiFiEntry> _removableWiFis = new List<TrustedWiFiEntry>();
        private List<TrustedWiFiEntry> _displayedTrustedWiFis = new List<TrustedWiFiEntry>();

        /// <summary>
        /// Matches gateways by name while ignoring accents; any item that is not a Gateway,
        /// including the null group placeholders in Gateways, never matches.
        /// </summary>
        public Func<object, string, bool> SearchFilter { get; set; } = (o, s) =>
        {
            var gateway = o as Gateway;
            if (gateway == null) return false;

            return gateway.Name.ContainsAccentInsensitive(s);
        };

        public AutoConnectSettingsViewModel(IEvents events,
            ITrustedNetworksSetting trustedNetworksSetting,
            IIsAppStartAutoConnectEnabledSetting isAppStartAutoConnectEnabledSetting,
            IIsWiFiAutoConnectEnabledSetting isWiFiAutoConnectEnabledSetting,
            IAutoConnectToGatewaySetting autoConnectToGatewaySetting,
            ILog log, IAnalytics analytics) : base(events, log, analytics)
        {
            _trustedNetworksSetting = trustedNetworksSetting;
            _isAppStartAutoConnectEnabledSetting = isAppStartAutoConnectEnabledSetting;
            _isWiFiAutoConnectEnabledSetting = isWiFiAutoConnectEnabledSetting;
            _autoConnectToGatewaySetting = autoConnectToGatewaySetting;

            DisplayName = Texts.AutoConnectSettingsTitle;
        }
        public bool IsAutoConnectEditable
        {
            get => _isAutoConnectEditable;
            private set => Set(ref _isAutoConnectEditable, value);
        }
        public bool IsAppAutoConnectEnabled
        {
            get => _isAppAutoConnectEnabled;
            private set => Set(ref _isAppAutoConnectEnabled, value);
        }
        public bool IsWiFiAutoConnectEnabled
        {
            get => _isWiFiAutoConnectEnabled;
            private set => Set(ref _isWiFiAutoConnectEnabled, value);
        }
        public bool IsAlwaysOnVpnEnabled
        {
            get => _isAlwaysOnVpnEnabled;
            private set => Set(ref _isAlwaysOnVpnEnabled, value);
        }
        public List<Gateway> Gateways
        {
            get => _gateways;
            private set => Set(ref _gateways, value);
        }
        public Gateway AutoConnectGateway
        {
            get => _autoConnectGateway;
            set
            {
                // A null selection is ignored, so the stored setting is never cleared from here.
                if (value == null)
                {
                    return;
                }

                var oldValue = _autoConnectGateway;
                // Set returns true only when the value changed, so reselecting the current gateway
                // writes nothing. ChangeSettingAsync is started without being awaited, so the
                // setter returns before the setting write completes.
                if (Set(ref _autoConnectGateway, value))
                {
                    async Task ChangeSettingAsync()
                    {
                        // The synthetic nearest entry is stored as Option.None, and any other
                        // gateway as a present value.
                        Option<Gateway> selection = _autoConnectGateway.Equals(_nearestGatewayEntry)
                                                  ? Option<Gateway>.None
                                                  : (Option<Gateway>)_autoConnectGateway;
                        try
                        {
                            await _autoConnectToGatewaySetting.Overwrite(selection);
                            Analytics.Log(new AutoConnectGatewayChanged(selection));
                        }
                        catch (DomainException)
                        {
                            // On failure the previous selection is restored through Set, which
                            // notifies the view again; analytics is logged only after a successful
                            // write.
                            Set(ref _autoConnectGateway, oldValue);
                        }
                    }
                    ChangeSettingAsync();
                }
            }
        }
        public string CurrentWiFiName
        {
            get => _currentWiFiName;
            private set => Set(ref _currentWiFiName, value);
        }
        public List<TrustedWiFiEntry> RemovableWiFis
        {
            get => _removableWiFis;
            private set => Set(ref _removableWiFis, value);
        }
        public List<TrustedWiFiEntry> DisplayedTrustedWiFis
        {
            get => _displayedTrustedWiFis;
            private set => Set(ref _displayedTrustedWiFis, value);
        }
        public bool IsCurrentWiFiTrusted
        {
            get => _isCurrentWiFiTrusted;
            private set => Set(ref _isCurrentWiFiTrusted, value);
        }
        public bool IsVpnServiceActive
        {
            get => _isVpnServiceActive;
            private set => Set(ref _isVpnServiceActive, value);
        }
        public bool IsWiFiEditable
        {
            get => _isWiFiEditable;
            private set => Set(ref _isWiFiEditable, value);
        }
        /// <summary>
        /// Derived value with no backing field, so the handlers that change its inputs raise its
        /// change notification themselves.
        /// </summary>
        public bool HasForcedSettings => !IsAutoConnectEditable ||
                                         !IsWiFiEditable ||
                                         _remoteWiFiSsids.Any();

        /// <summary>
        /// The property is not changed here: the negated current value is logged and written, and
        /// the new state arrives through the IsAppStartAutoConnectEnabledChangedEvent handler.
        /// Analytics is logged before the write, so a failed write is still counted.
        /// </summary>
        public async void ToggleAppAutoConnect()
        {
            Analytics.Log(new AutoConnectSettingWhenLaunchAppChanged(!IsAppAutoConnectEnabled));
            try
            {
                await _isAppStartAutoConnectEnabledSetting.Overwrite(!IsAppAutoConnectEnabled);
            }
            catch (DomainException)
            {
                // Re-raising the notification makes bindings read the unchanged value again, so a
                // toggle the user already flipped shows the stored state.
                NotifyOfPropertyChange(() => IsAppAutoConnectEnabled);
            }
        }

        /// <summary>
        /// Same pattern as ToggleAppAutoConnect: log, write the negated value, and let
        /// IsWiFiAutoConnectEnabledChangedEvent update the property.
        /// </summary>
        public async void ToggleWiFiAutoConnect()
        {
            Analytics.Log(new AutoConnectSettingWhenUntrustedWiFiChanged(!IsWiFiAutoConnectEnabled));
            try
            {
                await _isWiFiAutoConnectEnabledSetting.Overwrite(!IsWiFiAutoConnectEnabled);
            }
            catch (DomainException)
            {
                NotifyOfPropertyChange(() => IsWiFiAutoConnectEnabled);
            }
        }

        public async void AddWiFiToTrustedList(string ssId)
        {
            // The displayed lists are updated only by the trusted-networks event handler; a failed
            // add is swallowed and leaves them as they were.
            Log.Info($"User: change setting TrustedNetworkList: Add '{ssId.Mask()}'");

            try
            {
                await _trustedNetworksSetting.Add(ssId);
            }
            catch (DomainException)
            {

            }
        }

        public async void RemoveFromTrustedList(TrustedWiFiEntry entry)
        {
            // Null input is ignored, and remote entries are not part of the locally stored list,
            // so they cannot be removed here.
            if (entry == null || entry.IsRemote)
            {
                return;
            }

            Log.Info($"User: change setting TrustedNetworkList: Remove '{entry.Ssid.Mask()}'");

            try
            {
                await _trustedNetworksSetting.Remove(entry.Ssid);
            }
            catch (DomainException)
            {

            }
        }

        /// <summary>
        /// Builds the list as the nearest entry, a null placeholder, private gateways, another null
        /// placeholder, then every other gateway, each group keeping the event's distance order.
        /// For example, private A and C with public B, given in the order A, B, C, yield [Nearest,
        /// null, A, C, null, B].
        /// </summary>
        public Task Handle(GatewaysChangedEvent e) => SyncTask.Run(()
            => Gateways = new[]{ _nearestGatewayEntry }
                .Concat(new Gateway[1])
                .Concat(e.GatewaysOrderedByDistance.Where(g => g.Type == GatewayType.Private))
                .Concat(new Gateway[1])
                .Concat(e.GatewaysOrderedByDistance.Where(g => g.Type != GatewayType.Private))
                .ToList());

        public Task Handle(IsAppStartAutoConnectEnabledChangedEvent e) => SyncTask.Run(()
            => IsAppAutoConnectEnabled = e.NewValue.IfNull(false));

        public Task Handle(IsWiFiAutoConnectEnabledChangedEvent e) => SyncTask.Run(()
            => IsWiFiAutoConnectEnabled = e.NewValue.IfNull(false));

        public Task Handle(AutoConnectToGatewayChangedEvent e) => SyncTask.Run(() =>
        {
            // Writing the field directly skips the setter, so an incoming value is never written
            // back to the setting. A present but null value maps to the nearest entry, and an
            // absent value leaves no selection (null).
            _autoConnectGateway = e.NewValue.HasValue
                                   ? e.NewValue.Value.IfNull(_nearestGatewayEntry)
                                   : null;
            // A forced value makes the gateway selection read-only.
            IsAutoConnectEditable = !e.IsForced;
            NotifyOfPropertyChange(() => AutoConnectGateway);
            NotifyOfPropertyChange(() => HasForcedSettings);
        });

        public Task Handle(AutoConnectTrustedNetworksChangedEvent e) => SyncTask.Run(() =>
        {
            IsWiFiEditable = !e.IsForced;

            // A null list is treated as empty.
            var currentNetworks = e.NewValue.IfNull(new List<string>());

            _remoteWiFiSsids = e.RemoteWiFiSsids;

            // When forced, nothing is removable, though the stored SSIDs are still displayed
            // below.
            RemovableWiFis = e.IsForced
                ? new List<TrustedWiFiEntry>()
                : currentNetworks.Select(ssid => new TrustedWiFiEntry(ssid, false))
                                 .ToList();

            // Remote SSIDs come first, flagged as remote, followed by the local ones. For example,
            // remote [X] and stored [Y], not forced, give displayed [X remote, Y] and removable
            // [Y].
            var displayed = new List<TrustedWiFiEntry>();
            displayed.AddRange(_remoteWiFiSsids.Select(ssid => new TrustedWiFiEntry(ssid, true)));
            displayed.AddRange(currentNetworks.Select(ssid => new TrustedWiFiEntry(ssid, false)));
            DisplayedTrustedWiFis = displayed;

            NotifyOfPropertyChange(() => HasForcedSettings);
        });

        /// <summary>
        /// Only the gateway list is cleared; the current selection and the other properties keep
        /// their values.
        /// </summary>
        public Task Handle(UserLoggedOutEvent e) => SyncTask.Run(()
            => Gateways = new List<Gateway>());

        public Task Handle(WiFiChangedEvent e) => SyncTask.Run(() =>
        {
            // A missing SSID is shown as an empty name.
            CurrentWiFiName = e.Ssid.IfNull(string.Empty);
            IsCurrentWiFiTrusted = e.IsTrusted;
        });

        public Task Handle(UserServicesChangedEvent e) => SyncTask.Run(()
            => IsVpnServiceActive = e.IsVpnServiceActive);

        public Task Handle(AlwaysOnVpnEnabledChangedEvent e) => SyncTask.Run(()
            => IsAlwaysOnVpnEnabled = e.NewValue.IfNull(false));

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // The screen-open analytics event is logged before base activation runs.
            Analytics.Log(new OpenAutoConnectPreferences());
            await base.OnActivateAsync(cancellationToken);
        }
    }
}
