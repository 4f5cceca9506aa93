using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.User.ServiceMessages
{
    /// <summary>
    /// Tells the app whether the remote settings force multi-factor sign-in.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MfaForcedUserRemoteSettingChangedEvent : IServiceMessage
    {
        public bool IsForced { get; set; }
    }
}
