/*
 * Immutable payload describing a failed kill switch call: the exception text, whether enabling
 * (true) or disabling (false) failed, and the exception's file-not-found flag.
 */
namespace CalsaTra.Domain.KillSwitch
{
    public class KillSwitchFailedEvent
    {
        public KillSwitchFailedEvent(string exceptionInfo, bool failedToEnable, bool isKillSwitchFileNotFound)
        {
            ExceptionInfo = exceptionInfo;
            FailedToEnable = failedToEnable;
            IsKillSwitchFileNotFound = isKillSwitchFileNotFound;
        }

        public string ExceptionInfo { get; }

        public bool FailedToEnable { get; }
        public bool IsKillSwitchFileNotFound { get; }
    }
}
