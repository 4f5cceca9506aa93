using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    /// <summary>
    /// Asks the service to turn the threat block setting on or off.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SetIsThreatBlockEnabledSettingCmd : IAppCommand
    {
        public bool NewValue { get; set; }
    }
}
