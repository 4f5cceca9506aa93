using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.ServiceMessages.SmartAccess
{
    [ExcludeFromCodeCoverage]
    public class SmartAccessRemoteSettingChangedEvent : IServiceMessage
    {
        public bool SmartAccessEnabled { get; set; }
    }
}
