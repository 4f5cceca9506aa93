/*
 * Event describing a kill switch failure: the exception text, whether it happened while enabling,
 * and whether the kill switch file was missing.
 */
namespace CalsaTra.Domain2.KillSwitch;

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
