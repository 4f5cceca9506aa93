using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.MfaShared;

namespace CalsaTra.ServiceContracts.LoginFlow.ServiceMessages
{
    [ExcludeFromCodeCoverage]
    public class MustEnterMfaCmd : IServiceMessage
    {
        public MfaConfigurationItem[] SupportedMfaList { get; set; }
    }
}
