using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.MfaShared;

namespace CalsaTra.ServiceContracts.User.ServiceMessages
{
    /// <summary>
    /// Tells the app the user's multi-factor methods have changed and if they were fetched online.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MfaConfigurationChangedEvent : IServiceMessage
    {
        public MfaConfigurationItem[] MfaConfigurationItems { get; set; }
        public bool IsFetchedOnline { get; set; }
    }
}
