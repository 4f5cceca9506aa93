using System.Net;

namespace CalsaTra.Domain.Api.Models
{
    public class Route
    {
        public IPAddress Destination { get; set; }
        public byte NetMaskLength { get; set; }
    }
}
