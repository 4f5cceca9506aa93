using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.Update.Models;

namespace CalsaTra.ServiceContracts.Update.ServiceMessages
{
    /// <summary>
    /// Tells the app an update is ready to install.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class UpdateReadyEvent : IServiceMessage
    {
        public UpdateInfo UpdateInfo { get; set; }
    }
}
