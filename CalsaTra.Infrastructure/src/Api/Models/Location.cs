/*
 * Holds optional API coordinates and passes both of them to GeoCoordinate.Create, which returns an
 * Option.
 */
using DalnoTro.Utils;

namespace CalsaTra.Infrastructure.Api.Models
{
    public class Location
    {
        public double? Latitude { get; set; }
        
        public double? Longitude { get; set; }
        
        public Option<GeoCoordinate> LocationParsed => GeoCoordinate.Create(Latitude, Longitude);
    }
}
