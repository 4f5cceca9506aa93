/*
 * Data object describing one VPN gateway: a string Identifier, an optional CountryCode wrapped in
 * SerializableOption, a name, a Shared or Private type, and two feature booleans.
 */
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Serialization;

namespace CalsaTra.ServiceContracts.Gateways
{
    [ExcludeFromCodeCoverage]
    public class Gateway
    {
        /// <summary>
        /// Legacy identifier from the API.
        /// </summary>
        [System.Obsolete("Use Identifier instead")]
        public int? Id { get; set; }

        /// <summary>
        /// String key to use in place of the obsolete nullable Id.
        /// </summary>
        public string Identifier { get; set; }
        public SerializableOption<string> CountryCode { get; set; }
        public string Name { get; set; }
        public GatewayType Type { get; set; }
        public bool IsSmartAccessEnabled { get; set; }
        public bool IsSplitTunneling { get; set; }
    }

    /// <summary>
    /// Explicit values 0 and 1 keep the numbers fixed if members are reordered.
    /// </summary>
    public enum GatewayType
    {
        Shared = 0,
        Private = 1
    }
}
