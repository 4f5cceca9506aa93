using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.User.AppMessages
{
    [ExcludeFromCodeCoverage]
    public class GetSmsCodeCmd : IAppCommand
    {
        public string PhoneNumber { get; set; }
    }
}
