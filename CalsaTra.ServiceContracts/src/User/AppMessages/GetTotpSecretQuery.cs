using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.User.AppMessages
{
    /// <summary>
    /// This query has no payload.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class GetTotpSecretQuery : IAppQueryRequest<string>
    {
    }
}
