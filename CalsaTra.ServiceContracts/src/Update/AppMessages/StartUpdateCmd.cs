using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Update.AppMessages
{
    /// <summary>
    /// This command has no payload.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class StartUpdateCmd : IAppCommand
    {
    }
}
