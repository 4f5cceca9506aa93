/*
 * Contract for replacing this bool setting asynchronously through Overwrite.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain2.Settings.KillSwitch
{
    public interface IIsKillSwitchEnabledSetting
    {
        Task Overwrite(bool newValue);
    }
}
