using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    /// <summary>
    /// Asks the service to turn the always-on VPN setting on or off.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SetAlwaysOnVpnSettingCmd : IAppCommand
    {
        public bool NewValue { get; set; }
    }
}
