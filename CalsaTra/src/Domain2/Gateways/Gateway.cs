/*
 * Immutable gateway description with value equality. Equals and GetHashCode compare Id,
 * Identifier, Type, Name and the two flags but leave CountryCode out, so two gateways that differ
 * only in country code are equal.
 */
using System;
using DalnoTro.Utils;

namespace CalsaTra.Domain2.Gateways;

public class Gateway
{
    public Gateway(
        int? id,
        string identifier,
        Option<string> countryCode,
        string name,
        GatewayType type,
        bool isSmartAccessEnabled,
        bool isSplitTunneling)
    {
        Id = id;
        Identifier = identifier;
        CountryCode = countryCode;
        Name = name;
        Type = type;
        IsSmartAccessEnabled = isSmartAccessEnabled;
        IsSplitTunneling = isSplitTunneling;
    }

    /// <summary>
    /// Kept alongside Identifier, may be null, and still part of equality and hashing.
    /// </summary>
    [Obsolete("Use Identifier instead")]
    public int? Id { get; }
        
    public string Identifier { get; }
    public Option<string> CountryCode { get; }
    public string Name { get; }
    public GatewayType Type { get; }
    public bool IsSmartAccessEnabled { get; }
    public bool IsSplitTunneling { get; }
        
    public override bool Equals(object obj)
    {
        return obj is Gateway other &&
               Id == other.Id &&
               Identifier == other.Identifier &&
               Type == other.Type &&
               Name == other.Name &&
               IsSmartAccessEnabled == other.IsSmartAccessEnabled &&
               IsSplitTunneling == other.IsSplitTunneling;
    }

    /// <summary>
    /// Uses the same six fields as Equals, so equal gateways always produce the same hash.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(Id, Identifier, Type, Name, IsSmartAccessEnabled, IsSplitTunneling);
    }
}
