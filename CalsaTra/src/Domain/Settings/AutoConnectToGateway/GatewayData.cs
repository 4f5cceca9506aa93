/*
 * Stored auto-connect gateway reference, held as a nullable numeric Id and a string Identifier.
 */
namespace CalsaTra.Domain.Settings.AutoConnectToGateway
{
    public class GatewayData
    {
        public int? Id { get; set; }
        public string Identifier { get; set; }
    }
}
