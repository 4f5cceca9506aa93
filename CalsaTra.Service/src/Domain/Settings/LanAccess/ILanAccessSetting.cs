/*
 * Defines the LAN access setting, changed through a Task-returning setter.
 */
using System.Threading.Tasks;

namespace CalsaTra.Service.Domain.Settings.LanAccess
{
    public interface ILanAccessSetting
    {
        Task SetIsEnabled(bool value);
    }
}
