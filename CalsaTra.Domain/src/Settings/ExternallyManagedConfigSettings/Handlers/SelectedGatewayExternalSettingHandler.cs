/*
 * Applies an externally managed selected-gateway value to the auto-connect gateway setting by
 * matching it against the gateway list received through GatewaysChangedEvent. Apply waits on a
 * TaskCompletionSource. The first gateway event completes it with true, and a logout completes it
 * with false. Logout also clears the list and replaces the source, so later calls wait for the
 * next gateway event. NearestGateway clears the selection; any other name is looked up among
 * private gateways first, then shared ones.
 */
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Gateways;
using CalsaTra.Domain.Settings.AutoConnectToGateway;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.Settings.ExternallyManagedConfigSettings.Handlers
{
    public class SelectedGatewayExternalSettingHandler : IExternalSettingHandler, IListen<GatewaysChangedEvent>,
        IListen<UserLoggedOutEvent>
    {
        private readonly IAutoConnectToGatewaySetting _autoConnectToGatewaySetting;
        private readonly ILog _log;
        private readonly string _nearestGatewayValue = "NearestGateway";
        private System.Collections.Generic.List<Gateway> _gateways;
        /// <summary>
        /// The result says whether gateways arrived (true) or the user logged out first (false).
        /// </summary>
        private TaskCompletionSource<bool> _waitGatewaysTcs = new TaskCompletionSource<bool>();

        public SelectedGatewayExternalSettingHandler(IAutoConnectToGatewaySetting autoConnectToGatewaySetting,
            ILog log)
        {
            _autoConnectToGatewaySetting = autoConnectToGatewaySetting;
            _log = log;
        }

        public string SettingKey => "SelectedGateway";

        public async Task Apply(string valueString, bool isForced)
        {
            // Returns without applying anything when the wait ended because of a logout.
            if (!await _waitGatewaysTcs.Task)
                return;
            valueString = valueString.Trim('"');
            // The comparison ignores case, so "nearestgateway" also overwrites the setting with
            // None.
            if (StringEquals(valueString, _nearestGatewayValue))
                await _autoConnectToGatewaySetting.Overwrite(Option<Gateway>.None, isForced);
            else if (!await TrySet(valueString, GatewayType.Private, isForced))
                if (!await TrySet(valueString, GatewayType.Shared, isForced))
                    _log.Warn($"Could not set {SettingKey} setting. Gateway {valueString} not found.");
        }

        public Task RemoveForcedLocallyFlag()
        {
            return _autoConnectToGatewaySetting.RemoveForcedLocallyFlag();
        }

        public Task Handle(GatewaysChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                _gateways = e.GatewaysOrderedByName;
                // Only the first event completes the source; later events just replace the list.
                if (!_waitGatewaysTcs.Task.IsCompleted) _waitGatewaysTcs.SetResult(true);
            });
        }

        public Task Handle(UserLoggedOutEvent e)
        {
            return SyncTask.Run(() =>
            {
                // Releases any Apply still waiting on the old source with false, before the source
                // is swapped for a fresh one.
                if (!_waitGatewaysTcs.Task.IsCompleted)
                    _waitGatewaysTcs.SetResult(false);
                _gateways = null;
                _waitGatewaysTcs = new TaskCompletionSource<bool>();
            });
        }

        /// <summary>
        /// Finds the first gateway of the given type whose name matches, ignoring case. Private is
        /// tried before Shared, so a name used by both picks the private one. Returns false when
        /// nothing matches, letting the caller try the next type.
        /// </summary>
        private async Task<bool> TrySet(string value, GatewayType gatewayType, bool isForced)
        {
            var gateway =
                _gateways.FirstOrDefault(g =>
                    g.Type == gatewayType && StringEquals(value, g.Name));
            if (gateway == null)
                return false;
            await _autoConnectToGatewaySetting.Overwrite(gateway, isForced);
            return true;
        }

        private bool StringEquals(string value1, string value2)
        {
            return string.Compare(value1, value2, System.StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
