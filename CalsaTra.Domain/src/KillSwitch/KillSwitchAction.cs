/*
 * Two kill switch actions: Enable is zero, Disable is one.
 */
namespace CalsaTra.Domain.KillSwitch
{
    public enum KillSwitchAction
    {
        Enable,
        Disable
    }
}
