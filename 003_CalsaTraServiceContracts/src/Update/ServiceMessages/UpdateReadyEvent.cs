using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.Update.Models;

namespace CalsaTra.ServiceContracts.Update.ServiceMessages
{
    [ExcludeFromCodeCoverage]
    public class UpdateReadyEvent : IServiceMessage
    {
        public UpdateInfo UpdateInfo { get; set; }
    }
}
