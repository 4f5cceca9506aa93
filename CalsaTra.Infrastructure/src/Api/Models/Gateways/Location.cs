/*
 * Optional latitude and longitude; LocationParsed hands them to GeoCoordinate.Create each time it
 * is read.
 */
using DalnoTro.Utils;

namespace CalsaTra.Infrastructure.Api.Models.Gateways
{
    public class Location
    {
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public Option<GeoCoordinate> LocationParsed => GeoCoordinate.Create(Latitude, Longitude);
    }
}
