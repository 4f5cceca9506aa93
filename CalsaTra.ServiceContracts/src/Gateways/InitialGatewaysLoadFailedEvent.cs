/*
 * Service message with no fields, in the gateway message group.
 */
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Gateways
{
    [ExcludeFromCodeCoverage]
    public class InitialGatewaysLoadFailedEvent : IServiceMessage
    {
    }
}
