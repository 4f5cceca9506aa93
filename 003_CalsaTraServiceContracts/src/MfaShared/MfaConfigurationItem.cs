using System.Diagnostics.CodeAnalysis;

namespace CalsaTra.ServiceContracts.MfaShared
{
    [ExcludeFromCodeCoverage]
    public class MfaConfigurationItem
    {
        public bool Enabled { get; set; }
        public MfaType Method { get; set; }
        public string MaskedPhoneNumber { get; set; }
    }
}
