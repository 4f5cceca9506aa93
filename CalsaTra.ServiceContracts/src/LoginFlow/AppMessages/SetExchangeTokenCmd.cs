using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.LoginFlow.AppMessages
{
    /// <summary>
    /// Hands the service the token the provider's page passed to the app after a third-party sign-in.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SetExchangeTokenCmd : IAppCommand
    {
        public string ExchangeToken { get; set; }
    }
}
