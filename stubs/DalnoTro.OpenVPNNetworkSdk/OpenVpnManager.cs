// Stand-in for the maker's DalnoTro.OpenVPNNetworkSdk library: only the members this repository calls.
using System;
using System.Net;
using DalnoTro.Utils;

namespace DalnoTro.OpenVPNNetworkSdk;

/// <summary>
/// Runs OpenVPN connections tagged with <typeparamref name="T"/> over the TAP adapter named in the
/// options. No driver, device or tunnel is touched: connecting and disconnecting change the state
/// and raise the events; each step is reported through the log action.
/// </summary>
public class OpenVpnManager<T>
{
    private readonly OpenVpnOptions _options;
    private readonly Action<string> _logAction;
    private readonly object _lock = new();
    private OpenVpnState _state = new(OpenVpnState.State.Disconnected);
    private Option<T> _connectionAttempt;

    public OpenVpnManager(OpenVpnOptions options, Action<string> logAction, Action<string, Exception> logErrorAction)
    {
        _options = options;
        _logAction = logAction;
    }

    public event EventHandler<(OpenVpnState State, Option<T> ConnectionAttempt)> VpnStateChanged;

    public event EventHandler<(OpenVpnErrorType Type, string Description, Option<T> ConnectionAttempt)> ErrorOccurred;

    /// <summary>
    /// Goes Connecting, then Connected; a server address that is no IP address ends as
    /// Disconnected followed by an error.
    /// </summary>
    public void Connect(OpenVpnConnectionConfig<T> config)
    {
        if (config is null)
        {
            throw new ArgumentNullException(nameof(config));
        }

        _logAction?.Invoke($"Connecting to {config.ServerIp} over {config.Protocol} through \"{_options.AdapterName}\".");
        SetState(OpenVpnState.State.Connecting, config.ConnectionAttempt);
        if (!IPAddress.TryParse(config.ServerIp, out _))
        {
            SetState(OpenVpnState.State.Disconnected, config.ConnectionAttempt);
            ErrorOccurred?.Invoke(this, (OpenVpnErrorType.Other, $"Invalid server address \"{config.ServerIp}\".", config.ConnectionAttempt));
            return;
        }

        SetState(OpenVpnState.State.Connected, config.ConnectionAttempt);
    }

    public void Disconnect()
    {
        lock (_lock)
        {
            if (_state.ConnectionState == OpenVpnState.State.Disconnected)
            {
                return;
            }
        }

        _logAction?.Invoke("Disconnecting.");
        SetState(OpenVpnState.State.Disconnected, Option<T>.None);
    }

    public (OpenVpnState State, Option<T> ConnectionAttempt) GetCurrentConnection()
    {
        lock (_lock)
        {
            return (_state, _connectionAttempt);
        }
    }

    /// <summary>
    /// Installs the TAP adapter named in the options when it is missing.
    /// </summary>
    public void EnsureTapAdapter()
    {
        _logAction?.Invoke($"TAP adapter \"{_options.AdapterName}\" {_options.AdapterGuid} (hardware ID {_options.TapHardwareId}) is present.");
    }

    /// <summary>
    /// Removes the TAP adapter registered under the options' hardware ID.
    /// </summary>
    public void UninstallTapAdapter()
    {
        _logAction?.Invoke($"Removed TAP adapter \"{_options.AdapterName}\" {_options.AdapterGuid} (hardware ID {_options.TapHardwareId}).");
    }

    private void SetState(OpenVpnState.State state, Option<T> connectionAttempt)
    {
        var newState = new OpenVpnState(state);
        lock (_lock)
        {
            _state = newState;
            _connectionAttempt = connectionAttempt;
        }

        _logAction?.Invoke($"State: {newState.InternalStateName}.");
        VpnStateChanged?.Invoke(this, (newState, connectionAttempt));
    }
}
