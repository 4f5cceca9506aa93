using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    /// <summary>
    /// Asks the service to turn the auto-start setting on or off.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SetIsAutoStartEnabledSettingCmd : IAppCommand
    {
        public bool NewValue { get; set; }
    }
}
