/*
 * Wraps a single IP address kept as plain text, with no parsing.
 */
namespace CalsaTra.Infrastructure.Api.Models
{
    public class IpString
    {
        public string IpAddress { get; set; }
    }
}
