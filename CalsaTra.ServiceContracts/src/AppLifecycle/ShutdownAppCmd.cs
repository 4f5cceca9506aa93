/*
 * Service message with no fields, also tagged INotResendable rather than ISupersedeResendable.
 */
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.AppLifecycle
{
    [ExcludeFromCodeCoverage]
    public class ShutdownAppCmd : IServiceMessage, INotResendable
    {
    }
}
