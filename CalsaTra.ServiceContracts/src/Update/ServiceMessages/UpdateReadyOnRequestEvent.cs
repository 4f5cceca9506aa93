using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.Update.Models;

namespace CalsaTra.ServiceContracts.Update.ServiceMessages
{
    /// <summary>
    /// Answers CheckForUpdateCmd when an update is found.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class UpdateReadyOnRequestEvent : IServiceMessage
    {
        public UpdateInfo UpdateInfo { get; set; }
    }
}
