using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.MfaShared;

namespace CalsaTra.ServiceContracts.User.ServiceMessages
{
    [ExcludeFromCodeCoverage]
    public class MfaConfigurationChangedEvent : IServiceMessage
    {
        public MfaConfigurationItem[] MfaConfigurationItems { get; set; }
        public bool IsFetchedOnline { get; set; }
    }
}
