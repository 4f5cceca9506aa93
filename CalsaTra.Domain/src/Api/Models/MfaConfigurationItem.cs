using System;

namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// A second-factor method of the user: its type, whether it is on, and the masked phone number.
    /// </summary>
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
}
