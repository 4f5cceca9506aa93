using System.Diagnostics.CodeAnalysis;

namespace CalsaTra.ServiceContracts.MfaShared
{
    /// <summary>
    /// One multi-factor method of the user and whether it is enabled.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MfaConfigurationItem
    {
        public bool Enabled { get; set; }
        public MfaType Method { get; set; }
        public string MaskedPhoneNumber { get; set; }
    }
}
