using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.User.AppMessages
{
    /// <summary>
    /// Even though it is named a command, it is a query with no payload; the reply is an int.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SendVerificationCodeCmd : IAppQueryRequest<int>
    {
    }
}
