using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Gateways
{
    /// <summary>
    /// This command has no payload.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class GatewaysForceRefreshCmd : IAppCommand
    {
    }
}
