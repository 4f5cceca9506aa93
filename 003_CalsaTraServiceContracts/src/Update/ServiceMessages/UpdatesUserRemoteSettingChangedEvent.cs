using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Update.ServiceMessages
{
    [ExcludeFromCodeCoverage]
    public class UpdatesUserRemoteSettingChangedEvent : IServiceMessage
    {
        public bool AutoUpdatesEnabled { get; set; }
    }
}
