using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.AppVersioning.ServiceMessages
{
    [ExcludeFromCodeCoverage]
    public class AppSupportabilityInfoChangedEvent : IServiceMessage
    {
        public SupportabilityLevel Level { get; set; }
    }
}
