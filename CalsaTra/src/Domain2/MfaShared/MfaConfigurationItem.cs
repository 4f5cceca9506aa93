/*
 * Mutable MFA configuration entry whose Equals and GetHashCode both cover Enabled, Method and
 * MaskedPhoneNumber, so two items are equal exactly when all three match.
 */
using System;

namespace CalsaTra.Domain2.MfaShared;

public class MfaConfigurationItem
{
    public bool Enabled { get; set; }
    public MfaType Method { get; set; }
    public string MaskedPhoneNumber { get; set; }

    public override bool Equals(object obj)
    {
        return obj is MfaConfigurationItem other &&
               Enabled == other.Enabled &&
               Method == other.Method &&
               MaskedPhoneNumber == other.MaskedPhoneNumber;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Enabled, Method, MaskedPhoneNumber);
    }
}
