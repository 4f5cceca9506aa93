/*
 * Stores the user's VPN protocol choice and keeps it valid against the protocols that have been
 * disabled. Overwrite passes each value through TryFixValue, and so does a
 * DisabledVpnProtocolsChangedEvent, so an Unknown or disabled choice falls back to Auto.
 * ActualizeSetting copies each published value into _lastValue, which the disabled-protocols
 * handler checks again. SetVpnProtocol takes a conflict value of the kind GetConflict computes and
 * reconnects to the active gateway when that value is CurrentlyConnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.Vpn;
using CalsaTra.Domain.VpnProtocolDisabling;
using CalsaTra.Domain.VpnStatus;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.Protocol
{
    public class VpnProtocolSetting : LocalSettingBase<VpnProtocolSettingSelection>, IVpnProtocolSetting,
        IListen<DisabledVpnProtocolsChangedEvent>
    {
        readonly ILog _log;
        readonly IAnalytics _analytics;
        readonly IVpn _vpn;
        readonly ICurrentConnection _currentConnection;
        readonly IMainThread _mainThread;

        /// <summary>
        /// Last published value; it is empty until a value is published and again after an empty
        /// value (for example on logout), and then Handle does no fixing.
        /// </summary>
        Option<VpnProtocolSettingSelection> _lastValue;
        /// <summary>
        /// Starts empty, so before the first DisabledVpnProtocolsChangedEvent only Unknown is
        /// replaced by Auto.
        /// </summary>
        IEnumerable<VpnProtocolSettingSelection> _disabledProtocolSelections = Array.Empty<VpnProtocolSettingSelection>();

        public VpnProtocolSetting(IEvents events, IUserSettingsAndCacheRepository repository, ILog log,
            IAnalytics analytics, IVpn vpn, ICurrentConnection currentConnection, IMainThread mainThread)
            : base(events, repository, log)
        {
            _log = log;
            _analytics = analytics;
            _vpn = vpn;
            _currentConnection = currentConnection;
            _mainThread = mainThread;
        }

        /// <summary>
        /// Returns None while disconnected, CurrentlyConnected when the active gateway has a server
        /// usable with the new choice, and NoProtocolOnCurrentlyConnected otherwise, including when
        /// no active gateway is known.
        /// </summary>
        public ProtocolChangeConflict GetConflict(VpnProtocolSettingSelection newVpnProtocolSetting)
        {
            if (!_currentConnection.IsActive)
            {
                return ProtocolChangeConflict.None;
            }

            if (HasWhereToReconnect(newVpnProtocolSetting))
            {
                return ProtocolChangeConflict.CurrentlyConnected;
            }

            return ProtocolChangeConflict.NoProtocolOnCurrentlyConnected;
        }

        public async Task SetVpnProtocol(VpnProtocolSettingSelection newVpnProtocolSetting,
            ProtocolChangeConflict protocolChangeConflict, bool isForcedLocally = false)
        {
            await Overwrite(newVpnProtocolSetting, isForcedLocally);

            // A change while connected is followed here by reconnecting to the same gateway; the
            // connect call is posted to the main thread.
            if (protocolChangeConflict == ProtocolChangeConflict.CurrentlyConnected)
            {
                // Taken before the schedule call, so the connect goes to the gateway active at the
                // time of the change even if the connection changes before the queued action runs.
                var reconnectGateway = _currentConnection.ActiveGateway.Value;

                _mainThread.ScheduleInEventQueue(() => _vpn.Connect(reconnectGateway.Identifier));
            }
        }

        /// <summary>
        /// Reapplies the stored choice whenever the disabled set changes, publishing without
        /// rethrowing, since no user action started it.
        /// </summary>
        public async Task Handle(DisabledVpnProtocolsChangedEvent e)
        {
            // Needs an initial value because short-circuiting can skip the TryFixValue call that
            // would otherwise assign it.
            VpnProtocolSettingSelection fixedValue = default;
            var disabledProtocolSettings = e.ConvertedToSettingEnum;
            // Stored before TryFixValue runs so the check uses the new disabled set.
            _disabledProtocolSelections = disabledProtocolSettings;

            // Writes and notifies only when a value exists, it needs fixing and the repository
            // reports a change; for example a stored OpenVpnTcp with OpenVpnTcp now disabled
            // becomes Auto.
            var updated = _lastValue.HasValue
                          && TryFixValue(_lastValue.Value, out fixedValue)
                          && await UpdateInDb(ConvertToInternal(fixedValue));

            if (updated)
            {
                ActualizeAndNotify(fixedValue, false);
            }
        }

        protected override System.Linq.Expressions.Expression<Func<SettingsModel, VpnProtocolSettingSelection>>
            PropertyExpression => sm => sm.SelectedVpnProtocol;

        protected override Option<SettingChangedEventBase<VpnProtocolSettingSelection>> CreateChangedEvent(
            Option<VpnProtocolSettingSelection> value, bool isForcedLocally)
            => new VpnProtocolSettingChangedEvent(value, isForcedLocally);

        /// <summary>
        /// Records the value before the base step, so the protocol handler sees it even if the base
        /// step throws.
        /// </summary>
        protected override void ActualizeSetting(SettingChangedEventBase<VpnProtocolSettingSelection> e)
        {
            _lastValue = e.NewValue;
            base.ActualizeSetting(e);
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, Unknown is always replaced, Auto never is, and
        /// any other choice is replaced only when it is in the disabled set; the return value tells
        /// whether a replacement happened.
        /// </summary>
        protected override bool TryFixValue(VpnProtocolSettingSelection value,
            out VpnProtocolSettingSelection fixedValue)
        {
            var changed = value == VpnProtocolSettingSelection.Unknown
                          || !(value == VpnProtocolSettingSelection.Auto)
                          && _disabledProtocolSelections.Contains(value);

            fixedValue = changed ? VpnProtocolSettingSelection.Auto : value;
            return changed;
        }

        /// <summary>
        /// Auto accepts any server, so it needs only a gateway with at least one server; any other
        /// choice needs a server whose Technology equals its mapped technology, and an Unknown
        /// choice reaches ToVpnTechnology, which throws ArgumentOutOfRangeException.
        /// </summary>
        private bool HasWhereToReconnect(VpnProtocolSettingSelection newVpnProtocolSetting)
        {
            return _currentConnection.ActiveGateway.HasValue
                   && _currentConnection.ActiveGateway.Value.Servers.Any(s =>
                       newVpnProtocolSetting == VpnProtocolSettingSelection.Auto
                       || (s.Technology == newVpnProtocolSetting.ToVpnTechnology()));
        }
    }
}
