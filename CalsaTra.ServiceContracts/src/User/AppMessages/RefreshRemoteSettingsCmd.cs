using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.User.AppMessages
{
    /// <summary>
    /// This command has no payload.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class RefreshRemoteSettingsCmd : IAppCommand
    {
    }
}
