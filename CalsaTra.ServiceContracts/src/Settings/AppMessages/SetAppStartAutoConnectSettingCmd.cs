using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    /// <summary>
    /// Asks the service to turn connecting on app start on or off.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SetAppStartAutoConnectSettingCmd : IAppCommand
    {
        public bool NewValue { get; set; }
    }
}
