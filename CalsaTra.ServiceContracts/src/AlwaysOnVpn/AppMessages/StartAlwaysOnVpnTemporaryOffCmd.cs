/*
 * Empty app command asking for always-on VPN to go off temporarily; it carries no fields.
 */
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.AlwaysOnVpn.AppMessages
{
    [ExcludeFromCodeCoverage]
    public class StartAlwaysOnVpnTemporaryOffCmd : IAppCommand
    {
    }
}
