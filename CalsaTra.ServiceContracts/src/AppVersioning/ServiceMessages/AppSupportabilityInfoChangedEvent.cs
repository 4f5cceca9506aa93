using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.AppVersioning.ServiceMessages
{
    /// <summary>
    /// Tells the app the support level of its version has changed.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AppSupportabilityInfoChangedEvent : IServiceMessage
    {
        public SupportabilityLevel Level { get; set; }
    }
}
