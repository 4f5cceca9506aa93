using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Settings.AppMessages
{
    /// <summary>
    /// Asks what changing to the given protocol would do to the current connection.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class GetVpnProtocolChangeConflictQuery : IAppQueryRequest<ProtocolChangeConflict>
    {
        public VpnProtocolSettingSelection VpnProtocolSettingSelection { get; set; }
    }
}
