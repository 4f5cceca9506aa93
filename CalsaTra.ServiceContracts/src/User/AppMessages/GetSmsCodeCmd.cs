using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.User.AppMessages
{
    /// <summary>
    /// Asks the service to send a multi-factor setup code by SMS to the given phone number.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class GetSmsCodeCmd : IAppCommand
    {
        public string PhoneNumber { get; set; }
    }
}
