using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.User.ServiceMessages
{
    [ExcludeFromCodeCoverage]
    public class MfaForcedUserRemoteSettingChangedEvent : IServiceMessage
    {
        public bool IsForced { get; set; }
    }
}
