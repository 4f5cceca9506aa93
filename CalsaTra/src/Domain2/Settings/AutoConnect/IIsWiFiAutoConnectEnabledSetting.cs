/*
 * Contract for replacing this bool setting asynchronously through Overwrite.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain2.Settings.AutoConnect
{
    public interface IIsWiFiAutoConnectEnabledSetting
    {
        Task Overwrite(bool newValue);
    }
}
