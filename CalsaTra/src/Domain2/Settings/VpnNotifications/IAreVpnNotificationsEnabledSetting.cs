using System.Threading.Tasks;

namespace CalsaTra.Domain2.Settings.VpnNotifications;

/// <summary>
/// Write-only contract: callers can set this flag but cannot read it here.
/// </summary>
public interface IAreVpnNotificationsEnabledSetting
{
    Task Overwrite(bool newValue);
}
