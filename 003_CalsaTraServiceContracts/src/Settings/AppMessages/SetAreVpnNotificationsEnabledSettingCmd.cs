using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    [ExcludeFromCodeCoverage]
    public class SetAreVpnNotificationsEnabledSettingCmd : IAppCommand
    {
        public bool NewValue { get; set; }
    }
}
