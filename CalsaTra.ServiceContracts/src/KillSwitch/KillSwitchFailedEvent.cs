using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.KillSwitch
{
    /// <summary>
    /// Tells the app the kill switch could not be turned on or off, with the error text.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class KillSwitchFailedEvent : IServiceMessage
    {
        public string ExceptionInfo { get; set; }
        /// <summary>
        /// True when enabling failed, false when disabling failed.
        /// </summary>
        public bool FailedToEnable { get; set; }
        public bool IsKillSwitchFileNotFound { get; set; }
    }
}
