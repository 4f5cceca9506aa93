/*
 * Contract for replacing this bool setting asynchronously through Overwrite.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain2.Settings.AutoStart
{
    public interface IIsAutoStartEnabledSetting
    {
        Task Overwrite(bool newValue);
    }
}
