/*
 * App command with no fields, grouped with the other lifecycle messages.
 */
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.AppLifecycle
{
    [ExcludeFromCodeCoverage]
    public class AppIsShuttingDownEvent : IAppCommand
    {
    }
}
