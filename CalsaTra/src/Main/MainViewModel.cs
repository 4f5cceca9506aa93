/*
 * Backs the main window by turning domain events into bindable state: gateway lists split into
 * organization, shared and pinned, the current VPN state object, device-posture blocking flags, an
 * app-version warning and update-check progress. User actions such as refreshing gateways,
 * toggling a gateway, checking device status or asking for an update call injected services. They
 * mostly do not set the outcome themselves; the outcome arrives later through the matching Handle
 * method. Most state changes run inside SyncTask.Run. Smart access inputs are cached in fields and
 * pushed onto the connected state object whenever any of them changes, or when a new connected
 * state is created. One cancellation token source field is written by both RefreshGatewaysAsync
 * and CheckDspCurrentStatus.
 */
using Caliburn.Micro;
using DalnoTro.Utils;
using CalsaTra.AlwaysOnVpn;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Utils;
using CalsaTra.Converters;
using CalsaTra.Dialogs;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain2.AppVersioning;
using CalsaTra.Domain2.DeviceSecurityPosture;
using CalsaTra.Domain2.Exceptions;
using CalsaTra.Domain2.Gateways;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Domain2.Service;
using CalsaTra.Domain2.Settings.FavoriteGateways;
using CalsaTra.Domain2.Settings.SmartAccess;
using CalsaTra.Domain2.Shutdown;
using CalsaTra.Domain2.Timer;
using CalsaTra.Domain2.Updates;
using CalsaTra.Domain2.User;
using CalsaTra.Domain2.Vpn;
using CalsaTra.Domain2.Vpn.Events;
using CalsaTra.Domain2.Vpn.Models;
using CalsaTra.General.Screens;
using CalsaTra.Main.VpnStates;
using CalsaTra.Resources;
using CalsaTra.Shell;
using CalsaTra.TrayIcon;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using VpnState = CalsaTra.Main.VpnStates.VpnState;
using VpnConnectionState = CalsaTra.Domain2.Vpn.Models.VpnState;
using ILog = CalsaTra.Common.Domain.Log.ILog;

namespace CalsaTra.Main
{
    /// <summary>
    /// Each IListen&lt;T&gt; listed here has a matching Handle(T) method below, sixteen in all.
    /// </summary>
    public class MainViewModel :
        B2BScreen,
        IOnlyOneActiveWindow,
        IMainWindow,
        IListen<GatewaysChangedEvent>,
        IListen<InitialGatewaysLoadFailedEvent>,
        IListen<UserLoggedOutEvent>,
        IListen<VpnStateChangedEvent>,
        IListen<UserServicesChangedEvent>,
        IListen<LocalVpnIpChangedEvent>,
        IListen<SmartAccessDnsNameChangedEvent>,
        IListen<SmartAccessRemoteSettingChangedEvent>,
        IListen<AppSupportabilityInfoChangedEvent>,
        IListen<DspIsPreliminaryBlockedEvent>,
        IListen<DspIsBlockedChangedEvent>,
        IListen<FavoriteGatewaysSettingChangedEvent>,
        IListen<UpdateAvailableEventBase>,
        IListen<NoUpdatesEvent>,
        IListen<UpdateFailedEvent>,
        IListen<ServiceFailureEvent>
    {
        public OnlyOneActiveWindowType Type => OnlyOneActiveWindowType.Main;

        private readonly IVpn _vpn;
        private readonly IGateways _gateways;
        private readonly IDspCheck _dspCheck;
        private readonly IDialogs _dialogs;
        private readonly IUpdates _updates;
        private readonly IShutdown _shutdown;
        /// <summary>
        /// Ticks once per second after a device status check so the countdown properties refresh;
        /// OnDspCheckCooldownTimerTick stops it once the countdown reaches zero.
        /// </summary>
        private readonly IPeriodicTimer _dspCheckCooldownTimer;
        private readonly IDateTime _dateTime;
        private readonly IFavoriteGatewaysSetting _favoriteGatewaysSetting;

        public TrayIconViewModel TrayIcon { get; }

        public bool IsVisible { get; set; }

        /// <summary>
        /// Holds only gateways of type Private, in the distance order given by
        /// GatewaysChangedEvent.
        /// </summary>
        public BindableCollection<Gateway> OrganizationGateways { get; } = new BindableCollection<Gateway>();
        /// <summary>
        /// Holds only gateways of type Shared, in the same distance order.
        /// </summary>
        public BindableCollection<Gateway> SharedGateways { get; } = new BindableCollection<Gateway>();
        /// <summary>
        /// Follows the order of PinnedSharedGatewaysIds rather than distance; any change made to it
        /// outside UpdatePinnedGateways is written back to the favorites setting by
        /// OnPinnedSharedGatewaysChanged.
        /// </summary>
        public BindableCollection<Gateway> PinnedSharedGateways { get; } = new BindableCollection<Gateway>();

        /// <summary>
        /// Replaced as a whole list on each FavoriteGatewaysSettingChangedEvent; it can keep IDs
        /// that have no matching gateway, which are then simply not shown as pinned.
        /// </summary>
        private List<string> _pinnedSharedGatewaysIds = new List<string>();
        public List<string> PinnedSharedGatewaysIds
        {
            get => _pinnedSharedGatewaysIds;
            private set => Set(ref _pinnedSharedGatewaysIds, value);
        }

        /// <summary>
        /// Starts as disconnected and is replaced by a new state object on each VPN state event,
        /// while the SmartAccess object inside a connected state is updated in place.
        /// </summary>
        private VpnState _currentVpnConnectionState = new DisconnectedVpnState();

        public VpnState CurrentVpnConnectionState
        {
            get => _currentVpnConnectionState;
            private set
            {
                if (_currentVpnConnectionState is ErrorVpnState && value is DisconnectedVpnState)
                {
                    // Error is preserved and needs to be acknowledged first.
                    // For example, if `CalculateActiveGateway` was cancelled in `ErrorVpnState.OnEnter`,
                    // we don't want that to forcefully trigger the transition back to `DisconnectedVpnState`.
                    return;
                }

                if (Set(ref _currentVpnConnectionState, value))
                {
                    // NotifyOfPropertyChange() is ought to trigger re-evaluation of bindings to these
                    // properties in addition to their own setters.
                    // Apparently, this doesn't happen for `CurrentVpnConnectionState`. Probably because
                    // of how `DynamicEventHandlers` works.
                    // Let's improvise here in such a way not to break anything.
                    NotifyActiveGatewayWarningsChanged();
                }
            }
        }

        /// <summary>
        /// True only when the last VPN event was Connected, carried connection info, and that info
        /// reported a non-preferred protocol.
        /// </summary>
        private bool _isConnectedWithNotPreferredProtocol;
        public bool IsConnectedWithNotPreferredProtocol
        {
            get => _isConnectedWithNotPreferredProtocol;
            private set
            {
                if (Set(ref _isConnectedWithNotPreferredProtocol, value))
                {
                    NotifyActiveGatewayWarningsChanged();
                }
            }
        }

        /// <summary>
        /// Recomputed on every read from GetActiveGatewayWarnings; bindings learn of changes only
        /// through NotifyActiveGatewayWarningsChanged, which both the state setter and the protocol
        /// setter call when their value changes.
        /// </summary>
        public string ActiveGatewayWarningsAnnouncement => (string)_warningsToAnnouncement.Convert(
            values: GetActiveGatewayWarnings().Cast<object>().ToArray(),
            targetType: typeof(string),
            parameter: ".",
            culture: System.Globalization.CultureInfo.CurrentCulture
        );

        private void NotifyActiveGatewayWarningsChanged()
        {
            NotifyOfPropertyChange(nameof(ActiveGatewayWarningsAnnouncement));
        }

        private bool _isRefreshingGateways;
        public bool IsRefreshingGateways
        {
            get => _isRefreshingGateways;
            private set => Set(ref _isRefreshingGateways, value);
        }

        /// <summary>
        /// Starts true, turns false on the first gateways event or on an initial load failure, and
        /// turns true again on logout.
        /// </summary>
        private bool _isGatewaysListLoadingFirstTime = true;
        public bool IsGatewaysListLoadingFirstTime
        {
            get => _isGatewaysListLoadingFirstTime;
            private set => Set(ref _isGatewaysListLoadingFirstTime, value);
        }

        private bool _isGatewaysListLoadingError;
        public bool IsGatewaysListLoadingError
        {
            get => _isGatewaysListLoadingError;
            private set => Set(ref _isGatewaysListLoadingError, value);
        }

        private bool _isVpnServiceActive;
        public bool IsVpnServiceActive
        {
            get => _isVpnServiceActive;
            set => Set(ref _isVpnServiceActive, value);
        }

        /// <summary>
        /// True when the last blocking value came from a preliminary check event and false when it
        /// came from the final blocked-changed event.
        /// </summary>
        private bool _isBlockedAfterPreliminaryCheck;
        public bool IsBlockedSourcePreliminaryCheck
        {
            get => _isBlockedAfterPreliminaryCheck;
            private set => Set(ref _isBlockedAfterPreliminaryCheck, value);
        }

        private bool _isDeviceBlocked;
        public bool IsDeviceBlocked
        {
            get => _isDeviceBlocked;
            private set => Set(ref _isDeviceBlocked, value);
        }

        /// <summary>
        /// Latest gateway lookup by ID; it resolves pinned IDs and each gateway's smart access
        /// flag, and is replaced inside UpdateSmartAccessInfo so the connected state is recomputed
        /// against the new data.
        /// </summary>
        private DictionaryWithFallback<Gateway> _gatewaysDictionary = new DictionaryWithFallback<Gateway>();

        private DateTime _dspCheckStatusCooldownPeriodEnd;
        /// <summary>
        /// CheckDspCurrentStatus adds this 60 second period to the current time in its finally
        /// block to get _dspCheckStatusCooldownPeriodEnd.
        /// </summary>
        private readonly TimeSpan _dspCheckStatusCooldownPeriod = TimeSpan.FromSeconds(60);

        public bool IsDspCheckStatusCooldownPeriod => RemainingSeconds > 0;

        /// <summary>
        /// The int cast truncates toward zero, so 59.7 seconds left reads as 59 and 0.5 seconds
        /// left reads as 0, which already ends IsDspCheckStatusCooldownPeriod before the end time
        /// itself passes.
        /// </summary>
        public int RemainingSeconds => _dspCheckStatusCooldownPeriodEnd > _dateTime.Now ? (int)(_dspCheckStatusCooldownPeriodEnd - _dateTime.Now).TotalSeconds : 0;

        /// <summary>
        /// Whole seconds only, so 59 remaining seconds gives 00:00:59.
        /// </summary>
        public TimeSpan TimeRemaining => TimeSpan.FromSeconds(RemainingSeconds);

        private bool _isDspCheckingCurrentStatus;
        public bool IsDspCheckingCurrentStatus
        {
            get => _isDspCheckingCurrentStatus;
            private set => Set(ref _isDspCheckingCurrentStatus, value);
        }

        public IAlwaysOnVpnTemporaryOffStateWidgetViewModel AovTemporaryOffState { get; }

        /// <summary>
        /// Set by both RefreshGatewaysAsync and CheckDspCurrentStatus; CancelRefreshGateways
        /// cancels whichever source was stored last.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        /// <summary>
        /// The local IP, DNS name and organization flag are cached so they can be applied to a
        /// ConnectedVpnState that Map creates later.
        /// </summary>
        private IPAddress? _activeConnectionLocalIp;
        private string? _smartAccessDnsName;

        private bool _isSmartAccessEnabledForOrganization;

        private readonly TextsToBulletListConverter _warningsToAnnouncement = new TextsToBulletListConverter();

        /// <summary>
        /// Subscribing here means every change to PinnedSharedGateways persists to the favorites
        /// setting, except changes made inside UpdatePinnedGateways, which detaches the handler
        /// first.
        /// </summary>
        public MainViewModel(
           IEvents events,
           TrayIconViewModel trayIconViewModel,
           IVpn vpn,
           IGateways gateways,
           IDspCheck dspCheck,
           IDialogs dialogs,
           ILog log,
           IAnalytics analytics,
           IShutdown shutdown,
           IPeriodicTimer periodicTimer,
           IAlwaysOnVpnTemporaryOffStateWidgetViewModel alwaysOnVpnTemporaryOffState,
           IDateTime dateTime,
           IFavoriteGatewaysSetting favoriteGatewaysSetting,
           IUpdates updates
            ) : base(events, log, analytics)
        {
            TrayIcon = trayIconViewModel;
            _updates = updates;
            _vpn = vpn;
            _gateways = gateways;
            _dspCheck = dspCheck;
            _dialogs = dialogs;
            _shutdown = shutdown;
            AovTemporaryOffState = alwaysOnVpnTemporaryOffState;
            _dspCheckCooldownTimer = periodicTimer;
            _dateTime = dateTime;
            _favoriteGatewaysSetting = favoriteGatewaysSetting;

            PinnedSharedGateways.CollectionChanged += OnPinnedSharedGatewaysChanged;
        }

        /// <summary>
        /// True only while ForceClose awaits TryCloseAsync, so CanCloseAsync lets the window close
        /// without the confirm dialog.
        /// </summary>
        private bool _isForceClosing;
        /// <summary>
        /// Cancellation is only logged, and a domain error sets IsGatewaysListLoadingError and
        /// shows a dialog; on success nothing is set here because the new list arrives through
        /// Handle(GatewaysChangedEvent).
        /// </summary>
        public async Task RefreshGatewaysAsync()
        {
            Log.Info("User: Refresh gateways");
            IsRefreshingGateways = true;
            var cancellationTokenSource = _cancellationTokenSource = new CancellationTokenSource();
            try
            {
                // Results will be reported via Handle(GatewaysChangedEvent)
                await _gateways.ForceRefresh(cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                Log.Info("RefreshGateways cancelled");
            }
            catch (CalsaTra.Common.Domain.Exceptions.DomainException exception)
            {
                IsGatewaysListLoadingError = true;
                await _dialogs.ShowErrorDefaultDescription(() => Texts.ErrorGatewaysCheckFailedTitle, ex: exception);
            }
            finally
            {
                IsRefreshingGateways = false;

                // Clears the shared field only if it still holds this call's source, so a newer
                // overlapping refresh or status check keeps its own source.
                if (cancellationTokenSource == _cancellationTokenSource)
                {
                    _cancellationTokenSource = null;
                }
            }
        }

        /// <summary>
        /// Check current device status against the organization policy.
        /// </summary>
        public async Task CheckDspCurrentStatus()
        {
            // Ignores the call while a check is running or during the 60 second cooldown that
            // follows every check.
            if (IsDspCheckingCurrentStatus || IsDspCheckStatusCooldownPeriod)
            {
                return;
            }

            Log.Info("User: DSP check for current status starting.");
            IsDspCheckingCurrentStatus = true;

            var localCts = _cancellationTokenSource = new CancellationTokenSource();

            try
            {
                // Results will be reported via Handle(DspIsPreliminaryBlockedEvent) or Handle(DspIsBlockedChangedEvent)
                await _dspCheck.ForceDspCurrentStatusCheck();
            }
            catch (OperationCanceledException)
            {
                Log.Info("DSP check for current status cancelled");
            }
            catch (DomainException exception)
            {
                await _dialogs.ShowErrorDefaultDescription(() => Texts.ErrorDspCheckStatusFailedTitle, ex: exception);
            }
            finally
            {
                // Starting the cooldown in finally means failed and cancelled checks also wait the
                // full period before another check is accepted.
                _dspCheckStatusCooldownPeriodEnd = _dateTime.Now + _dspCheckStatusCooldownPeriod;
                NotifyOfPropertyChange(nameof(IsDspCheckStatusCooldownPeriod));
                _dspCheckCooldownTimer.Schedule(TimeSpan.FromSeconds(1), OnDspCheckCooldownTimerTick);

                // Cleared after the cooldown end is set, so the guard above never sees both flags
                // false between the end of one check and the start of the cooldown.
                IsDspCheckingCurrentStatus = false;

                // Same identity check as in RefreshGatewaysAsync, so a source stored by a later
                // call is not dropped.
                if (localCts == _cancellationTokenSource)
                {
                    _cancellationTokenSource = null;
                }
            }
        }

        /// <summary>
        /// Void wrapper that starts RefreshGatewaysAsync without returning its task.
        /// </summary>
        public async void RefreshGateways()
        {
            await RefreshGatewaysAsync();
        }

        /// <summary>
        /// Clearing the field after cancelling makes the identity checks in the finally blocks
        /// leave it alone.
        /// </summary>
        public void CancelRefreshGateways()
        {
            Log.Info("User: Cancel refresh gateways");
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = null;
        }

        /// <summary>
        /// Toggling the gateway that the active state already points at disconnects; any other
        /// gateway first gets a local Connecting state, passed straight to Handle rather than
        /// published, and then Connect is called. With an active connection to gateway A, toggling
        /// A disconnects, while toggling B shows B as connecting and connects to B.
        /// </summary>
        public async Task ToggleGatewayAsync(Gateway? gateway)
        {
            if (gateway == null)
            {
                Log.Warn($"ToggleGateway() got null despite all the effort :( Ignoring...\r\n{Environment.StackTrace}");
                return;
            }

            if (CurrentVpnConnectionState.IsActive && CurrentVpnConnectionState.GatewayId == gateway.Identifier)
            {
                await _vpn.Disconnect();
            }
            else
            {
                // A Connecting state also sets IsConnectedWithNotPreferredProtocol to false, since
                // that flag needs the Connected state.
                await Handle(new VpnStateChangedEvent(VpnConnectionState.Connecting, new ConnectionInfo(
                    gateway.Identifier,
                    gateway.Name,
                    VpnTechnology.Unknown,
                    true)));
                await _vpn.Connect(gateway);
            }
        }

        public async void ToggleGateway(Gateway gw)
        {
            await ToggleGatewayAsync(gw);
        }

        public void LogAnalytics(AnalyticEventBase analyticEvent)
        {
            Analytics.Log(analyticEvent);
        }

        /// <summary>
        /// The dictionary swap runs inside UpdateSmartAccessInfo, so a connected state's smart
        /// access flag is recomputed against the new gateways right after the lists change. Pinned
        /// gateways are resolved from the current IDs against the new dictionary, not the previous
        /// one.
        /// </summary>
        public async Task Handle(GatewaysChangedEvent e)
        {
            UpdateGatewaysCollection(OrganizationGateways, e.GatewaysOrderedByDistance.Where(g => g.Type == GatewayType.Private).ToList());
            UpdateGatewaysCollection(SharedGateways, e.GatewaysOrderedByDistance.Where(g => g.Type == GatewayType.Shared).ToList());

            UpdatePinnedGateways(PinnedSharedGatewaysIds, e.GatewaysDictionary);

            IsGatewaysListLoadingFirstTime = false;
            IsGatewaysListLoadingError = false;
            await UpdateSmartAccessInfo(() =>
            {
                _gatewaysDictionary = e.GatewaysDictionary;
            });
        }

        public Task Handle(InitialGatewaysLoadFailedEvent e)
        {
            return SyncTask.Run(() =>
            {
                IsGatewaysListLoadingFirstTime = false;
                IsGatewaysListLoadingError = true;
            });
        }

        /// <summary>
        /// Resets to first-time loading and forces a disconnected state, which the state setter
        /// ignores while an error is shown; PinnedSharedGateways is not cleared here.
        /// </summary>
        public Task Handle(UserLoggedOutEvent e)
        {
            return SyncTask.Run(() =>
            {
                IsGatewaysListLoadingFirstTime = true;
                CurrentVpnConnectionState = new DisconnectedVpnState();

                OrganizationGateways.Clear();
                SharedGateways.Clear();
            });
        }

        /// <summary>
        /// Both setters raise the warnings announcement change when their values differ from
        /// before.
        /// </summary>
        public Task Handle(VpnStateChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                CurrentVpnConnectionState = Map(e);
                IsConnectedWithNotPreferredProtocol = e.State == VpnConnectionState.Connected
                    && e.ConnectionInfo.HasValue
                    && !e.ConnectionInfo.Value.IsPreferredProtocol;
            });
        }

        public Task Handle(UserServicesChangedEvent e)
        {
            return SyncTask.Run(() => IsVpnServiceActive = e.IsVpnServiceActive);
        }

        /// <summary>
        /// Returns false on both paths unless force closing, so the window never closes by itself
        /// here. The dialog decides instead: its quit button calls Shutdown, and its cancel button
        /// publishes ShowAppCmd.
        /// </summary>
        public override async Task<bool> CanCloseAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            if (_isForceClosing)
            {
                return true;
            }

            Log.Info("User: Close main window -> Shutdown");
            if (await base.CanCloseAsync(cancellationToken))
            {
                // The quit button shuts the app down through the shutdown callback; Cancel
                // reopens the app.
                await _dialogs.Show<GeneralDialogViewModel>(new GeneralDialogViewModel(
                    title: () => Texts.ConfirmQuit,
                    description: () => Texts.ConfirmQuitDescription,
                    primaryButtonText: () => Texts.ButtonQuitApp,
                    secondaryButtonText: () => Texts.ButtonCancel,
                    primaryButtonAction: () => SyncTask.Run(() =>
                    {
                        _shutdown.Shutdown("Main window close");
                    }),
                    secondaryButtonAction: () => Events.Publish(new ShowAppCmd()),
                    isCloseButtonHidden: true));
                return false;
            }

            return false;
        }

        /// <summary>
        /// Does nothing when the screen is not active; otherwise the flag makes CanCloseAsync
        /// return true for this one close.
        /// </summary>
        public async Task ForceClose()
        {
            if (IsActive)
            {
                _isForceClosing = true;
                await TryCloseAsync();
                _isForceClosing = false;
            }
        }

        private bool _isAppVersionExpiring;
        private bool _userAcknowledgedAppVersionWarning;

        /// <summary>
        /// Once acknowledged it stays false in this instance: if the level leaves Supported the
        /// warning shows, and after AcknowledgeAppExpiringMessage later level changes never show it
        /// again, because the acknowledgement flag is never reset.
        /// </summary>
        [SuppressMessage("Code analysis", "S1104:Fields should not have public accessibility", Justification = "Data bindings")]
        public bool HasNotAcknowledgedAppVersionWarning => _isAppVersionExpiring && !_userAcknowledgedAppVersionWarning;

        public void AcknowledgeAppExpiringMessage()
        {
            _userAcknowledgedAppVersionWarning = true;
            NotifyOfPropertyChange(() => HasNotAcknowledgedAppVersionWarning);
        }

        /// <summary>
        /// Returns no warnings unless the state is active and the connection uses a non-preferred
        /// protocol, in which case it returns the single protocol warning.
        /// </summary>
        private IReadOnlyList<string> GetActiveGatewayWarnings()
        {
            if (!CurrentVpnConnectionState.IsActive)
            {
                return Array.Empty<string>();
            }

            if (IsConnectedWithNotPreferredProtocol)
            {
                return new[] { Texts.NoPreferredProtocolWarning };
            }

            return Array.Empty<string>();
        }

        private bool _isCheckingForUpdate;
        public bool IsCheckingForUpdate
        {
            get => _isCheckingForUpdate;
            private set => Set(ref _isCheckingForUpdate, value);
        }

        /// <summary>
        /// IsCheckingForUpdate blocks overlapping requests; after a successful call it stays true
        /// until one of the four outcome events arrives, and it is cleared here only when
        /// CheckForUpdate throws.
        /// </summary>
        public async Task UpdateNow()
        {
            if (IsCheckingForUpdate)
            {
                return;
            }

            Log.Info("User: Update now from app version warning");
            IsCheckingForUpdate = true;
            try
            {
                await _updates.CheckForUpdate();
                // The outcome is reported via Handle(UpdateAvailableEventBase), Handle(NoUpdatesEvent),
                // Handle(UpdateFailedEvent) or Handle(ServiceFailureEvent)
            }
            catch (Exception exception)
            {
                Log.Warn("Asking for an update check failed", exception);
                IsCheckingForUpdate = false;
            }
        }

        public Task Handle(UpdateAvailableEventBase e)
        {
            return SyncTask.Run(() => OnUpdateCheckFinished("Update offered"));
        }

        public Task Handle(NoUpdatesEvent e)
        {
            return SyncTask.Run(() => OnUpdateCheckFinished("No updates"));
        }

        public Task Handle(UpdateFailedEvent e)
        {
            return SyncTask.Run(() => OnUpdateCheckFinished("Update failed"));
        }

        public Task Handle(ServiceFailureEvent e)
        {
            return SyncTask.Run(() => OnUpdateCheckFinished("Service failure"));
        }

        /// <summary>
        /// Does nothing when no check started by UpdateNow is pending; while one is pending, any of
        /// the four outcome events clears the flag, whichever check produced it.
        /// </summary>
        private void OnUpdateCheckFinished(string reason)
        {
            if (!IsCheckingForUpdate)
            {
                return;
            }

            Log.Info($"Update check finished on app version warning: {reason}");
            IsCheckingForUpdate = false;
        }

        /// <summary>
        /// No saved window settings are supplied for the main window.
        /// </summary>
        public Task<ExpandoObject?> GetInitialWindowSettings()
        {
            return Task.FromResult<ExpandoObject?>(null);
        }

        public Task Handle(LocalVpnIpChangedEvent e)
        {
            return UpdateSmartAccessInfo(() => _activeConnectionLocalIp = e.LocalIp);
        }

        public Task Handle(SmartAccessDnsNameChangedEvent e)
        {
            // A null NewValue falls back to an info whose FQDN is null, so the cached DNS name
            // becomes null.
            return UpdateSmartAccessInfo(() => _smartAccessDnsName = e.NewValue.IfNull(new SmartAccessInfo(null, null)).SmartAccessFqdn);
        }

        public Task Handle(SmartAccessRemoteSettingChangedEvent e)
        {
            return UpdateSmartAccessInfo(() => _isSmartAccessEnabledForOrganization = e.IsSmartAccessEnabled);
        }

        public Task Handle(AppSupportabilityInfoChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                // Any level other than Supported counts as expiring.
                _isAppVersionExpiring = e.Level != SupportabilityLevel.Supported;
                NotifyOfPropertyChange(() => HasNotAcknowledgedAppVersionWarning);
            });
        }

        public Task Handle(FavoriteGatewaysSettingChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                // An empty Option becomes an empty list, which removes every pinned gateway from
                // the view.
                PinnedSharedGatewaysIds = e.NewValue.HasValue ? e.NewValue.Value.ToList() : new List<string>();

                UpdatePinnedGateways(PinnedSharedGatewaysIds, _gatewaysDictionary);
            });
        }

        public Task Handle(DspIsBlockedChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                IsDeviceBlocked = e.NewValue;
                IsBlockedSourcePreliminaryCheck = false;
            });
        }

        public Task Handle(DspIsPreliminaryBlockedEvent e)
        {
            return SyncTask.Run(() =>
            {
                IsDeviceBlocked = e.NewValue;
                IsBlockedSourcePreliminaryCheck = true;
            });
        }

        /// <summary>
        /// The handler is detached during the rebuild so that syncing from the setting does not
        /// write back to the setting. IDs missing from the dictionary are skipped: IDs a, b and c
        /// with b unknown give pinned gateways a and c.
        /// </summary>
        private void UpdatePinnedGateways(IReadOnlyList<string> favoriteGateways, DictionaryWithFallback<Gateway> gatewaysDictionary)
        {
            PinnedSharedGateways.CollectionChanged -= OnPinnedSharedGatewaysChanged;
            UpdateGatewaysCollection(PinnedSharedGateways, favoriteGateways.Select(fgId => gatewaysDictionary.GetById(fgId)).Where(fg => fg.HasValue).Select(fg => fg.Value).ToList());
            PinnedSharedGateways.CollectionChanged += OnPinnedSharedGatewaysChanged;
        }

        /// <summary>
        /// Writes the full ordered ID list on any change, so removing one pinned gateway saves the
        /// remaining IDs in their current order.
        /// </summary>
        private void OnPinnedSharedGatewaysChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            _favoriteGatewaysSetting.Overwrite(PinnedSharedGateways.Select(g => g.Identifier).ToList());
        }

        /// <summary>
        /// Connecting and Connected read ConnectionInfo as required. Connected gets a new
        /// SmartAccessInfo filled from the cached fields and the gateway dictionary, and every
        /// other state value maps to ErrorVpnState with no gateway.
        /// </summary>
        private VpnState Map(VpnStateChangedEvent e) => e.State switch
        {
            VpnConnectionState.Disconnected => new DisconnectedVpnState(),
            VpnConnectionState.Connecting => new ConnectingVpnState(_vpn, Log, e.ConnectionInfo!.Value.GatewayId, e.ConnectionInfo.Value.DisplayName, e.ConnectionInfo.Value.VpnProtocol),
            VpnConnectionState.Connected => new ConnectedVpnState(_vpn, Log, e.ConnectionInfo!.Value.GatewayId, e.ConnectionInfo!.Value.DisplayName, e.ConnectionInfo!.Value.VpnProtocol, UpdateSmartAccessObject(new ConnectedVpnState.SmartAccessInfo(), e.ConnectionInfo!.Value.GatewayId)),
            _ => new ErrorVpnState(_vpn, Log, Option<Gateway>.None)
        };

        /// <summary>
        /// Applies the field update first and then pushes all cached values into the current
        /// connected state's SmartAccess object; when not connected only the fields change, and Map
        /// applies them on the next connection.
        /// </summary>
        private Task UpdateSmartAccessInfo(Action? updateAction = null)
        {
            return SyncTask.Run(() =>
            {
                updateAction?.Invoke();
                if (CurrentVpnConnectionState is ConnectedVpnState ce)
                {
                    UpdateSmartAccessObject(ce.SmartAccess, ce.GatewayId);
                }
            });
        }

        /// <summary>
        /// Mutates and returns the same object. Smart access is enabled only when the organization
        /// flag is on, the gateway ID is found in the dictionary, and that gateway's own flag is
        /// on; with the organization flag on but the ID missing, the result is false.
        /// </summary>
        private ConnectedVpnState.SmartAccessInfo UpdateSmartAccessObject(ConnectedVpnState.SmartAccessInfo smartAccess, string gwId)
        {
            smartAccess.DnsName = _smartAccessDnsName;
            smartAccess.IpAddress = _activeConnectionLocalIp;
            var gw = _gatewaysDictionary.GetById(gwId);
            smartAccess.IsSmartAccessEnabled = _isSmartAccessEnabledForOrganization && gw.HasValue && gw.Value.IsSmartAccessEnabled;
            return smartAccess;
        }

        /// <summary>
        /// Reconciles by position to keep collection changes small: items that differ are replaced
        /// index by index, the surplus tail is removed, and new items are appended. Going from A,
        /// B, C to A, D replaces B with D and removes C; going from A, B, C to A, B, C, E only
        /// appends E.
        /// </summary>
        private static void UpdateGatewaysCollection(BindableCollection<Gateway> collection, IReadOnlyList<Gateway> newList)
        {
            // Replace updated gateways
            for (var i = 0; i < newList.Count; i++)
            {
                if (i < collection.Count)
                {
                    if (!collection[i].Equals(newList[i]))
                    {
                        // BindableCollection's indexer supports Property bindings, so we get smooth transition
                        collection[i] = newList[i];
                    }
                }
            }

            // Prune non-existent gateways
            while (collection.Count > newList.Count)
            {
                // Removing from the end keeps the indexes of the earlier items, which were already
                // reconciled, unchanged.
                collection.RemoveAt(collection.Count - 1);
            }

            // Append what's left
            IEnumerableExtensions.Apply(newList.Skip(collection.Count), collection.Add);
        }

        /// <summary>
        /// Refreshes the countdown each second. IsDspCheckStatusCooldownPeriod is notified only at
        /// the start and here at the end, when the timer stops and bindings see the flag turn
        /// false.
        /// </summary>
        private Task OnDspCheckCooldownTimerTick()
        {
            return SyncTask.Run(() =>
            {
                NotifyOfPropertyChange(nameof(RemainingSeconds));
                NotifyOfPropertyChange(nameof(TimeRemaining));

                if (RemainingSeconds <= 0)
                {
                    _dspCheckCooldownTimer.Stop();
                    NotifyOfPropertyChange(nameof(IsDspCheckStatusCooldownPeriod));
                }
            });
        }
    }
}
