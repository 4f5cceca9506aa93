/*
 * Event payload carrying whether LAN access is enabled; Firewall consumes it.
 */
namespace CalsaTra.Service.Domain.Settings.LanAccess
{
    public class LanAccessSettingData
    {
        public bool IsEnabled { get; set; }
    }
}
