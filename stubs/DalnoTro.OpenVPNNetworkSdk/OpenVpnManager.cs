// Stand-in for the maker's DalnoTro.OpenVPNNetworkSdk library: only the members this repository calls.
using System;

namespace DalnoTro.OpenVPNNetworkSdk;

/// <summary>
/// Runs OpenVPN connections tagged with <typeparamref name="T"/> over the TAP adapter named in the
/// options. No driver or device is touched; each step is reported through the log action.
/// </summary>
public class OpenVpnManager<T>
{
    private readonly OpenVpnOptions _options;
    private readonly Action<string> _logAction;

    public OpenVpnManager(OpenVpnOptions options, Action<string> logAction, Action<string, Exception> logErrorAction)
    {
        _options = options;
        _logAction = logAction;
    }

    /// <summary>
    /// Removes the TAP adapter registered under the options' hardware ID.
    /// </summary>
    public void UninstallTapAdapter()
    {
        _logAction?.Invoke($"Removed TAP adapter \"{_options.AdapterName}\" {_options.AdapterGuid} (hardware ID {_options.TapHardwareId}).");
    }
}
