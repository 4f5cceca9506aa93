/*
 * Root of every rule result. It holds a required identifier and throws ArgumentNullException when
 * given null. Equality and hash come from that identifier alone, and subclasses add their own
 * fields on top.
 */
using System;

namespace CalsaTra.Domain.DeviceSecurityPosture.CheckResults
{
    /// <summary>
    /// Stores result of a DSP rule check.
    /// </summary>
    public abstract class DspRuleResult
    {
        protected DspRuleResult(string identifier)
        {
            Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
        }

        public string Identifier { get; }

        public override bool Equals(object obj)
        {
            return obj is DspRuleResult other && Identifier == other.Identifier;
        }

        public override int GetHashCode()
        {
            return Identifier.GetHashCode();
        }
    }
}
