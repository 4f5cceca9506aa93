/*
 * Holds the centrally set settings as ForceableSetting subclasses, each pairing IsEnforced with
 * its own value, and gives all of them value equality. Each subclass Equals first checks the type
 * with a pattern match, then calls the base Equals for IsEnforced, then compares its own fields;
 * UserCentralizedSettings.Equals compares every setting through these overrides.
 */
using System;
using System.Collections.Generic;

namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// Settings an organisation sets centrally; value-equal so a refresh with the same content
    /// raises no change event.
    /// </summary>
    public class UserCentralizedSettings
    {
        /// <summary>
        /// Each setting is null when the server sends none; callers must handle that.
        /// </summary>
        public BoolSetting AutoUpdates { get; set; }
        public BoolSetting TwoFactorAuth { get; set; }
        public BoolSetting DownloadProtection { get; set; }
        public BoolSetting SmartAccess { get; set; }
        public BoolSetting AlwaysOnVpn { get; set; }
        public BoolSetting WebProtect { get; set; }
        public BoolSetting DeviceSecurityPosture { get; set; }
        public BoolSetting LanAccess { get; set; }
        public AutoConnectSetting AutoConnect { get; set; }
        public BoolSetting AutoLaunch { get; set; }
        public BoolSetting KillSwitch { get; set; }
        public WiFiSetting TrustedWifiNetworks { get; set; }

        public override bool Equals(object obj)
        {
            // The static object.Equals counts two nulls as equal and one null as different before
            // calling the override, so a setting missing on both sides is unchanged and one
            // missing on a single side is a change.
            return obj is UserCentralizedSettings other &&
                   Equals(AutoUpdates, other.AutoUpdates) &&
                   Equals(TwoFactorAuth, other.TwoFactorAuth) &&
                   Equals(DownloadProtection, other.DownloadProtection) &&
                   Equals(SmartAccess, other.SmartAccess) &&
                   Equals(AlwaysOnVpn, other.AlwaysOnVpn) &&
                   Equals(WebProtect, other.WebProtect) &&
                   Equals(DeviceSecurityPosture, other.DeviceSecurityPosture) &&
                   Equals(LanAccess, other.LanAccess) &&
                   Equals(AutoConnect, other.AutoConnect) &&
                   Equals(AutoLaunch, other.AutoLaunch) &&
                   Equals(KillSwitch, other.KillSwitch) &&
                   Equals(TrustedWifiNetworks, other.TrustedWifiNetworks);
        }

        public override int GetHashCode()
        {
            // Only five settings feed the hash; objects that differ only in the others hash alike
            // and Equals tells them apart, which still keeps equal objects hashing equal.
            return HashCode.Combine(AutoUpdates, AlwaysOnVpn, AutoConnect, KillSwitch, TrustedWifiNetworks);
        }
    }

    /// <summary>
    /// Auto-connect options plus an optional gateway name.
    /// </summary>
    public class AutoConnectSetting : ForceableSetting
    {
        public bool AutoConnectWhenAppLaunchesEnabled { get; set; }
        public bool AutoConnectOnUntrustedWifiEnabled { get; set; }
        public string Gateway { get; set; }

        /// <summary>
        /// base.Equals(obj) compares IsEnforced, so an enforced and an unenforced setting with the
        /// same options are different.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is AutoConnectSetting other && base.Equals(obj) &&
                   AutoConnectWhenAppLaunchesEnabled == other.AutoConnectWhenAppLaunchesEnabled &&
                   AutoConnectOnUntrustedWifiEnabled == other.AutoConnectOnUntrustedWifiEnabled &&
                   Gateway == other.Gateway;
        }

        public override int GetHashCode()
        {
            // IsEnforced is hashed directly instead of through the base hash, together with the
            // same fields Equals compares.
            return HashCode.Combine(IsEnforced, AutoConnectWhenAppLaunchesEnabled, AutoConnectOnUntrustedWifiEnabled, Gateway);
        }
    }

    /// <summary>
    /// An on/off value the organisation sets centrally.
    /// </summary>
    public class BoolSetting : ForceableSetting
    {
        public bool Enabled { get; set; }

        public override bool Equals(object obj)
        {
            return obj is BoolSetting other && base.Equals(obj) && Enabled == other.Enabled;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(IsEnforced, Enabled);
        }
    }

    /// <summary>
    /// Wi-Fi networks the organisation trusts.
    /// </summary>
    public class WiFiSetting : ForceableSetting
    {
        /// <summary>
        /// Starts as an empty list, so a new instance compares and hashes without a null list; a
        /// caller can still assign null, which the hash turns into a null count.
        /// </summary>
        public List<RemoteWiFiInfo> Networks { get; set; } = new List<RemoteWiFiInfo>();

        public override bool Equals(object obj)
        {
            return obj is WiFiSetting other && base.Equals(obj) && Networks.SequenceEqualsNullProof(other.Networks);
        }

        public override int GetHashCode()
        {
            // Only the network count is hashed: two settings each with three different networks
            // hash alike and only Equals separates them.
            return HashCode.Combine(IsEnforced, Networks?.Count);
        }
    }

    /// <summary>
    /// IsEnforced marks a value set centrally, which the user may not override.
    /// </summary>
    public class ForceableSetting
    {
        public bool IsEnforced { get; set; }

        public override bool Equals(object obj)
        {
            // Compares only IsEnforced; the subclasses reach it through base.Equals, so the flag
            // is checked in one place.
            return obj is ForceableSetting other && IsEnforced == other.IsEnforced;
        }

        public override int GetHashCode()
        {
            return IsEnforced.GetHashCode();
        }
    }
}
