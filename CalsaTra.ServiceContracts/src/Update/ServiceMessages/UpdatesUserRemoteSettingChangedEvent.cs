using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Update.ServiceMessages
{
    /// <summary>
    /// Tells the app whether the remote settings enable automatic updates.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class UpdatesUserRemoteSettingChangedEvent : IServiceMessage
    {
        public bool AutoUpdatesEnabled { get; set; }
    }
}
