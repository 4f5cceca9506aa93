/*
 * Round-trips a gateway-like object through System.Text.Json with the shared Json.Options to fix
 * the wire format. Option properties are written as the bare value or null, an IPAddress as its
 * dotted string, and a GeoCoordinate as an object with longitude before latitude. The second test
 * checks that an explicit null and a missing property both read back as None.
 */
using System.Net;
using System.Text.Json;
using DalnoTro.Utils;
using Json = CalsaTra.Common.Infra.Serialization.Json.Json;

namespace CalsaTra.Common.Infra.Tests
{
    public class JsonTests
    {
        public class Gateway
        {
            public Option<string> Name { get; set; }
            public Option<int> Load { get; set; }
            public IPAddress Ip { get; set; }
            public GeoCoordinate Location { get; set; }
        }

        [Fact]
        public void Options_WriteBareValuesAndReadThemBack()
        {
            var gateway = new Gateway { Name = "fra1", Load = Option<int>.None, Ip = IPAddress.Parse("198.51.100.7"), Location = GeoCoordinate.Create(50.1, 8.7).Value };

            var json = JsonSerializer.Serialize(gateway, Json.Options);
            var read = JsonSerializer.Deserialize<Gateway>(json, Json.Options);

            // The exact string fixes property order and shows None written as null, not as a
            // wrapper object.
            Assert.Equal("{\"Name\":\"fra1\",\"Load\":null,\"Ip\":\"198.51.100.7\",\"Location\":{\"Longitude\":8.7,\"Latitude\":50.1}}", json);
            Assert.Equal(gateway.Name, read.Name);
            Assert.False(read.Load.HasValue);
            Assert.Equal(gateway.Ip, read.Ip);
            Assert.Equal(50.1, read.Location.Latitude);
            Assert.Equal(8.7, read.Location.Longitude);
        }

        [Theory]
        [InlineData("{\"Name\":null,\"Load\":7,\"Ip\":null}", false, 7)]
        [InlineData("{\"Name\":\"x\"}", true, null)]
        public void Options_NullAndAbsentReadAsNone(string json, bool hasName, int? load)
        {
            var read = JsonSerializer.Deserialize<Gateway>(json, Json.Options);

            Assert.Equal(hasName, read.Name.HasValue);
            // ToNullable maps None to null, so one int? parameter covers both the value case (7)
            // and the missing case.
            Assert.Equal(load, read.Load.ToNullable());
            // Ip is a plain reference, so both a JSON null and an absent property leave it null.
            Assert.Null(read.Ip);
        }
    }
}
