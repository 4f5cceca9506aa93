using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.User.ServiceMessages
{
    /// <summary>
    /// Tells the app whether the user's VPN service is active.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class UserServicesChangedEvent : IServiceMessage
    {
        public bool IsVpnServiceActive { get; set; }
    }
}
