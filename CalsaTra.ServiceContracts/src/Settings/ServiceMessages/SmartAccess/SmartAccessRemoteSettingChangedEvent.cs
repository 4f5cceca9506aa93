using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.ServiceMessages.SmartAccess
{
    /// <summary>
    /// Tells the app whether Smart Access is enabled in the remote settings.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SmartAccessRemoteSettingChangedEvent : IServiceMessage
    {
        public bool SmartAccessEnabled { get; set; }
    }
}
