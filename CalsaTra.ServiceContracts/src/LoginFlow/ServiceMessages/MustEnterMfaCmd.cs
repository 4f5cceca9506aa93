using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.MfaShared;

namespace CalsaTra.ServiceContracts.LoginFlow.ServiceMessages
{
    /// <summary>
    /// Asks the app to get a multi-factor code from the user, offering the configured methods.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MustEnterMfaCmd : IServiceMessage
    {
        public MfaConfigurationItem[] SupportedMfaList { get; set; }
    }
}
