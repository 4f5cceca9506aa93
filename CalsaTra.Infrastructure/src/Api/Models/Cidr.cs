namespace CalsaTra.Infrastructure.Api.Models
{
    /// <summary>
    /// Network given as a four-byte address plus prefix length.
    /// </summary>
    public class Cidr
    {
        public IPv4 Address { get; set; }
        public byte MaskLength { get; set; }
    }
}
