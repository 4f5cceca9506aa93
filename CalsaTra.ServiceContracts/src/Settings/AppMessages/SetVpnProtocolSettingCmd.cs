using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    /// <summary>
    /// Asks the service to change the VPN protocol setting.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SetVpnProtocolSettingCmd : IAppCommand
    {
        public VpnProtocolSettingSelection NewValue { get; set; }
        /// <summary>
        /// The conflict GetVpnProtocolChangeConflictQuery reported for this change.
        /// </summary>
        public ProtocolChangeConflict ProtocolChangeConflict { get; set; }
    }
}
