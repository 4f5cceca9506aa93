using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    /// <summary>
    /// Asks the service to turn the VPN notifications on or off.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SetAreVpnNotificationsEnabledSettingCmd : IAppCommand
    {
        public bool NewValue { get; set; }
    }
}
