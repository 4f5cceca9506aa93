using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.User.ServiceMessages
{
    [ExcludeFromCodeCoverage]
    public class UserServicesChangedEvent : IServiceMessage
    {
        public bool IsVpnServiceActive { get; set; }
    }
}
