using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Vpn.AppMessages
{
    /// <summary>
    /// This command has no payload.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class VpnDisconnectCmd : IAppCommand
    {
    }
}
