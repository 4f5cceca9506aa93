/*
 * Asynchronously replaces the always-on VPN setting with the given bool.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain2.Settings.AlwaysOnVpn
{
    public interface IAlwaysOnVpnSetting
    {
        Task Overwrite(bool newValue);
    }
}
