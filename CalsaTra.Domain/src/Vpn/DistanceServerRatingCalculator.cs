/*
 * Picks a server from those nearest to the client's own coordinates, which it learns from IP
 * insight change events, and breaks ties at random. Distances are integer-divided by 1000 and then
 * by 100, so servers in the same coarse bucket count as equally close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.IpInsights;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;

namespace CalsaTra.Domain.Vpn
{
    public class DistanceServerRatingCalculator: IBestServerPicker, IListen<IpInsightsChangedEvent>
    {
        private IpInsight _ipInsight;
        
        public Server GetBestServer(List<Server> remainingServers)
        {
            // Enumerable.Min throws on an empty list. Servers without coordinates get
            // Int32.MaxValue, so if no server has coordinates, all of them tie.
            var closestDistance = remainingServers.Min(DistanceFromHere);
            var serversBasedOnDistance = remainingServers.Where(s => DistanceFromHere(s) == closestDistance).ToList();
            
            return serversBasedOnDistance[_random.Next(serversBasedOnDistance.Count)];
        }
        
        public Task Handle(IpInsightsChangedEvent e) => SyncTask.Run(() => _ipInsight = e.NewValue);
        
        /// <summary>
        /// Without our own or the server's coordinates the server sorts last. Otherwise, for
        /// example, 250000 becomes 250 and then 2.
        /// </summary>
        private int DistanceFromHere(Server s) => !s.GeoCoordinate.HasValue || !HaveOurCoordinates()
            ? Int32.MaxValue
            : (int) (_ipInsight.Coordinates.Value.GetDistanceTo(s.GeoCoordinate.Value) / 1000 / 100);
        
        private bool HaveOurCoordinates() => _ipInsight != null && _ipInsight.Coordinates.HasValue;
        
        private readonly Random _random = new Random();
    }
}
