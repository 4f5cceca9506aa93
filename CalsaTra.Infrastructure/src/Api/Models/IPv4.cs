/*
 * An IPv4 address held as four separate byte properties, Byte_1 through Byte_4, each 0 to 255.
 */
namespace CalsaTra.Infrastructure.Api.Models
{
    public class IPv4
    {
        public byte Byte_1 { get; set; }
        public byte Byte_2 { get; set; }
        public byte Byte_3 { get; set; }
        public byte Byte_4 { get; set; }
    }
}
