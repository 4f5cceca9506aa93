/*
 * Event naming which setting action failed, using an enum with a dedicated auto-start case and a
 * catch-all Other, plus the exception text.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain2.Settings.FailedActualization;

public class FailedToActualizeSettingEvent
{
    public FailedToActualizeSettingEvent(FailedActionType failedAction, string exceptionToString)
    {
        FailedAction = failedAction;
        ExceptionToString = exceptionToString;
    }

    public FailedActionType FailedAction { get; }
    public string ExceptionToString { get; }

    public enum FailedActionType
    {
        IsAutoStartEnabledSetting,
        Other
    }
}
