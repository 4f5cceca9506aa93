/*
 * Contract for replacing this bool setting asynchronously through Overwrite.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain2.Settings.LanAccess
{
    public interface ILanAccessSetting
    {
        Task Overwrite(bool newValue);
    }
}
