/*
 * Service message with no fields, tagged INotResendable, unlike the superseding state events.
 */
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.AppLifecycle
{
    [ExcludeFromCodeCoverage]
    public class ServiceStartedEvent : IServiceMessage, INotResendable
    {
    }
}
