using System;
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.LoginFlow.ServiceMessages
{
    /// <summary>
    /// Asks the app to open the provider's sign-in page.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class RedirectUserToLoginUriCmd : IServiceMessage
    {
        public Uri Uri { get; set; }
    }
}
