using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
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
