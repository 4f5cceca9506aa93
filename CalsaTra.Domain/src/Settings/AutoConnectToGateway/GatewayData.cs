/*
 * Gateway reference keyed by a string Identifier; the integer Id is obsolete.
 */
using System;

namespace CalsaTra.Domain.Settings.AutoConnectToGateway
{
    public class GatewayData
    {
        [Obsolete("Use Identifier instead")]
        public int? Id { get; set; }
        public string Identifier { get; set; }
    }
}
