using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    /// <summary>
    /// Asks the service to turn the kill switch setting on or off.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SetIsKillSwitchEnabledSettingCmd : IAppCommand
    {
        public bool NewValue { get; set; }
    }
}
