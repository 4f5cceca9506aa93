/*
 * Fetches the user's gateway list, near the last known location when there is one, and keeps it
 * refreshed through ExpiringUserDataRefresh. Location updates, disabled VPN protocol changes and
 * logout change shared fields: the current coordinate, the coordinate used for the last fetch, the
 * last full gateway list and the disabled protocols. CreateDataChangedEvent reads those fields to
 * filter and sort copies of the list into a GatewaysChangedEvent. The handlers re-run it on the
 * kept list, so views update without a new fetch. When repository data is missing at startup, one
 * API load is attempted five seconds later.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Utils;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.IpInsights;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Timer;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.VpnProtocolDisabling;

namespace CalsaTra.Domain.Gateways
{
    public class Gateways : ExpiringUserDataRefresh<List<Gateway>>, IGateways,
        IListen<UserRepositoryReadyEvent>,
        IListen<IpInsightsChangedOnlineEvent>,
        IListen<IpInsightsChangedOfflineEvent>,
        IListen<DisabledVpnProtocolsChangedEvent>
    {
        private readonly IGatewaysApi _gatewaysApi;
        private readonly ICustomDnses _customDnses;
        /// <summary>
        /// Latest known location; it decides how Get queries and how events are sorted.
        /// </summary>
        private Option<GeoCoordinate> _geoCoordinate;
        /// <summary>
        /// Location the last fetch used; HaveMovedSignificantly measures against it.
        /// </summary>
        private Option<GeoCoordinate> _lastUsedGeoCoordinate;
        /// <summary>
        /// Unfiltered copy of the last published list; null means nothing has been published yet.
        /// </summary>
        private List<Gateway> _gateways;
        private IEnumerable<VpnTechnology> _disabledVpnProtocols = System.Array.Empty<VpnTechnology>();

        public Gateways(IEvents events, ITimer timer, IUserSettingsAndCacheRepository userRepository, IGatewaysApi gatewaysApi, ICustomDnses customDnses, ILog log, IDateTime dateTime) : base(events, timer, userRepository, log, dateTime)
        {
            _gatewaysApi = gatewaysApi;
            _customDnses = customDnses;
        }

        public Task ForceRefresh(System.Threading.CancellationToken cancellationToken = default)
        {
            return LoadFromApi(cancellationToken);
        }

        public async Task Handle(UserRepositoryReadyEvent e)
        {
            // A true result means the stored data was usable, so the delayed API load is skipped.
            if (await LoadFromRepository(e.IsLoginOnline))
            {
                return;
            }

            try
            {
                await Task.Delay(5000);
                // Skips the call if another path published gateways during the 5000 ms wait.
                if (_gateways == null)
                {
                    await LoadFromApi(System.Threading.CancellationToken.None);
                }
            }
            catch (DomainException)
            {
                // Only DomainException is caught; other exceptions propagate out of this handler.
                Events.PublishAndForget(new InitialGatewaysLoadFailedEvent());
            }
        }

        public override async Task Handle(UserLoggedOutEvent e)
        {
            // Clearing both coordinates and the list makes the next session fetch without a
            // location and lets the startup null check work again.
            _geoCoordinate = _lastUsedGeoCoordinate = Option<GeoCoordinate>.None;
            _gateways = null;
            await base.Handle(e);
        }

        public Task Handle(IpInsightsChangedOnlineEvent e)
        {
            return SyncTask.Run(() =>
            {
                // Updates with no coordinates are ignored entirely and leave the stored location
                // as it was.
                if (!e.NewValue.Coordinates.HasValue)
                {
                    return;
                }

                _geoCoordinate = e.NewValue.Coordinates;
                // The new coordinate is stored even when no refetch follows, so sorting uses it
                // next time.
                if (!HaveMovedSignificantly(e.NewValue.Coordinates.Value))
                {
                    return;
                }

                if (_gateways != null)
                {
                    // Republishes the kept list right away, so the order by distance follows the
                    // new location before the refetch.
                    Events.PublishAndForget(CreateDataChangedEvent(_gateways, false));
                }

                // The returned Task is not awaited; expiring the data starts the refetch that uses
                // the new coordinate.
                Handle(new ExpireDataCmd<List<Gateway>>());
            });
        }

        public Task Handle(IpInsightsChangedOfflineEvent e)
        {
            return SyncTask.Run(() =>
            {
                // May set the coordinate to none, which switches sorting to gateway name.
                _geoCoordinate = e.NewValue.Coordinates;
                if (!_lastUsedGeoCoordinate.HasValue)
                {
                    // Sets a baseline only if none exists, so a later online update measures
                    // distance from here.
                    _lastUsedGeoCoordinate = _geoCoordinate;
                }

                if (_gateways != null)
                {
                    Events.PublishAndForget(CreateDataChangedEvent(_gateways, false));
                }
            });
        }

        public Task Handle(DisabledVpnProtocolsChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                // Stored first, because CreateDataChangedEvent reads this field when filtering
                // servers.
                _disabledVpnProtocols = e.NewValue;
                if (_gateways != null)
                {
                    Events.PublishAndForget(CreateDataChangedEvent(_gateways, false));
                }
            });
        }

        protected override async Task<Expiring<List<Gateway>>> Get(System.Threading.CancellationToken cancellationToken)
        {
            // Reads the field once into a local, so the request and _lastUsedGeoCoordinate use the
            // same value even if a handler changes the field during the await.
            var geoCoordinate = _geoCoordinate;
            var result = geoCoordinate.HasValue
                ? await _gatewaysApi.Get(geoCoordinate.Value, cancellationToken)
                : await _gatewaysApi.Get(cancellationToken);
            // Runs only after the API call returns; a failed call skips both this line and the
            // baseline update.
            _customDnses.StartRefresh();
            _lastUsedGeoCoordinate = geoCoordinate;
            return result;
        }

        protected override bool HasChanged(List<Gateway> lastKnown, List<Gateway> newData)
        {
            // using a sequence comparer to compare if a changed has occurred, if a gateway is deleted from backoffice
            // or updated such as new technologies are added
            return !lastKnown.SequenceEqualsNullProof(newData);
        }

        protected override object CreateDataChangedEvent(List<Gateway> gateways, bool isFetchedOnline)
        {
            // Keeps an unfiltered copy so the handlers can republish it later.
            _gateways = gateways.ToList();

            // Servers are filtered on copies of the gateways, so the kept and stored gateways keep
            // every server and re-enabled protocols show their servers again on republishing.
            // Gateways left with no usable server are dropped from every list in the event.
            var gatewaysWithServers = gateways
                .Select(g => new Gateway
                {
                    Id = g.Id,
                    Identifier = g.Identifier,
                    Type = g.Type,
                    Name = g.Name,
                    Servers = g.Servers
                        .Where(DisabledVpnProtocolsFilter)
                        .Where(s => s.Technology != VpnTechnology.Unknown)
                        .ToList(),
                    IsSmartAccessEnabled = g.IsSmartAccessEnabled,
                    IsSplitTunneling = g.IsSplitTunneling,
                })
                .Where(g => g.Servers.Any())
                .ToList();

            // With a location, each gateway ranks by its nearest server. Servers without
            // coordinates count as double.MaxValue, so a gateway where no server has coordinates
            // sorts last. Without a location, the order is by Name.
            var gatewaysSorted = _geoCoordinate.HasValue
                ? gatewaysWithServers.OrderBy(g => g.Servers.Min(s => s.GeoCoordinate.HasValue ? s.GeoCoordinate.Value.GetDistanceTo(_geoCoordinate.Value) : double.MaxValue)).ToList()
                : gatewaysWithServers.OrderBy(g => g.Name).ToList();

            // ToDictionary throws if two kept gateways share an Identifier.
            return new GatewaysChangedEvent(gatewaysWithServers.OrderBy(g => g.Name).ToList(), gatewaysSorted,
                new DictionaryWithFallback<Gateway>(gatewaysWithServers.ToDictionary(g => g.Identifier)), isFetchedOnline);
        }

        // avoid situation where somebody download the app at airport and listed over a thousand of servers
        private bool HaveMovedSignificantly(GeoCoordinate newValue)
        {
            // True when no fetch has recorded a location yet, or when GetDistanceTo between the
            // two points exceeds 500_000.
            return !_lastUsedGeoCoordinate.HasValue ||
                   _lastUsedGeoCoordinate.Value.GetDistanceTo(newValue) > 500_000;
        }

        private bool DisabledVpnProtocolsFilter(Server s)
        {
            // A server is kept unless its technology appears in the disabled protocol list.
            return !_disabledVpnProtocols.Contains(s.Technology);
        }
    }

    /// <summary>
    /// Published when the delayed initial API load fails with a DomainException; it carries no
    /// data.
    /// </summary>
    public class InitialGatewaysLoadFailedEvent
    {
    }
}
