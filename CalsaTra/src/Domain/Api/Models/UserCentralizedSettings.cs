/*
 * Groups per-user settings, each optional and null when absent. Every setting derives from
 * ForceableSetting, so each value comes with its own IsEnforced flag.
 */
namespace CalsaTra.Domain.Api.Models;

public class UserCentralizedSettings
{
    public BoolSetting? AutoUpdates { get; set; }
    public BoolSetting? TwoFactorAuth { get; set; }
    public BoolSetting? DownloadProtection { get; set; }
    public BoolSetting? SmartAccess { get; set; }
    public BoolSetting? AlwaysOnVpn { get; set; }
    public BoolSetting? WebProtect { get; set; }
    public BoolSetting? DeviceSecurityPosture { get; set; }
    public BoolSetting? LanAccess { get; set; }
    public AutoConnectSetting? AutoConnect { get; set; }
    public BoolSetting? AutoLaunch { get; set; }
}

/// <summary>
/// Holds two independent auto-connect switches and an optional gateway string instead of one
/// Enabled flag.
/// </summary>
public class AutoConnectSetting : ForceableSetting
{
    public bool AutoConnectWhenAppLaunchesEnabled { get; set; }
    public bool AutoConnectOnUntrustedWifiEnabled { get; set; }
    public string? Gateway { get; set; }
}

public class BoolSetting : ForceableSetting
{
    public bool Enabled { get; set; }
}

/// <summary>
/// Base of both setting kinds; IsEnforced defaults to false.
/// </summary>
public class ForceableSetting
{
    public bool IsEnforced { get; set; }
}
