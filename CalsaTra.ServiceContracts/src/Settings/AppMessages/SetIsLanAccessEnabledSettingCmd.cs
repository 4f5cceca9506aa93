using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    /// <summary>
    /// Asks the service to turn local network access on or off.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SetIsLanAccessEnabledSettingCmd : IAppCommand
    {
        public bool NewValue { get; set; }
    }
}
