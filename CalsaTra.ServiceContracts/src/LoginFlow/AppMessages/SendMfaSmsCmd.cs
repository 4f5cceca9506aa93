using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.LoginFlow.AppMessages
{
    /// <summary>
    /// This command has no payload.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SendMfaSmsCmd : IAppCommand
    {
    }
}
