/*
 * Location and protection result for the device's public address, with value equality over all of
 * its fields.
 */
using System;
using System.Net;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// Where the device appears to be on the internet and whether that address is the VPN's.
    /// </summary>
    public class IpInsight
    {
        public Option<GeoCoordinate> Coordinates { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public bool IsProtected { get; set; }
        public Option<IPAddress> Ip { get; set; }

        public override bool Equals(object obj)
        {
            // Each Option is read through IfNull(null) before comparing. Coordinates compare by
            // latitude and longitude, not as GeoCoordinate objects, and the address uses IPAddress
            // value equality.
            return obj is IpInsight other &&
                   Equals(Coordinates.IfNull(null)?.Latitude, other.Coordinates.IfNull(null)?.Latitude) &&
                   Equals(Coordinates.IfNull(null)?.Longitude, other.Coordinates.IfNull(null)?.Longitude) &&
                   Country == other.Country &&
                   CountryCode == other.CountryCode &&
                   IsProtected == other.IsProtected &&
                   Equals(Ip.IfNull(null), other.Ip.IfNull(null));
        }

        public override int GetHashCode()
        {
            // Leaves out coordinates and address, so insights that differ only there share a hash;
            // equal insights still hash alike.
            return HashCode.Combine(Country, CountryCode, IsProtected);
        }
    }
}
