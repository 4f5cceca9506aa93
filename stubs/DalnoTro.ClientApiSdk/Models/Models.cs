// Stand-in for the maker's DalnoTro.ClientApiSdk library: only the members this repository calls.
using System;
using System.Net;
using DalnoTro.Utils;

namespace DalnoTro.ClientApiSdk.Models
{
    /// <summary>
    /// The access token sent with each request and the refresh token that renews it.
    /// </summary>
    public class Tokens
    {
        public string Token { get; set; }

        public string RefreshToken { get; set; }
    }

    /// <summary>
    /// The signed-in user's profile.
    /// </summary>
    public class Me
    {
        public string Id { get; set; }

        public string Email { get; set; }

        public string DisplayEmail { get; set; }

        public string MaskedDisplayEmail { get; set; }

        public string DisplayName { get; set; }

        public string AvatarLarge { get; set; }

        public string AvatarSmall { get; set; }
    }

    /// <summary>
    /// Where an IP address is and whether traffic from it is protected.
    /// </summary>
    public class IpInsights
    {
        public string Country { get; set; }

        public string CountryCode { get; set; }

        public bool? Protected { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public string Ip { get; set; }

        public Option<GeoCoordinate> LocationParsed => GeoCoordinate.Create(Latitude, Longitude);

        public Option<IPAddress> IpParsed => IpParser.Parse(Ip);
    }

    public class UserService
    {
        public DateTime? ExpiresAt { get; set; }

        public bool? IgnoreExpiresAt { get; set; }

        public ServiceInfo Service { get; set; }

        public class ServiceInfo
        {
            public string Identifier { get; set; }
        }
    }
}
