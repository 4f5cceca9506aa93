// Stand-in for the maker's DalnoTro.OpenVPNNetworkSdk library: only the members this repository calls.
namespace DalnoTro.OpenVPNNetworkSdk;

public class OpenVpnState
{
    public OpenVpnState(State connectionState)
    {
        ConnectionState = connectionState;
    }

    public enum State
    {
        Connected,
        Connecting,
        Disconnected
    }

    public State ConnectionState { get; }

    public string InternalStateName => ConnectionState.ToString();

    public override string ToString() => InternalStateName;
}

public enum TransportProtocol
{
    Udp,
    Tcp
}

public enum OpenVpnErrorType
{
    Other,
    Auth
}

/// <summary>
/// Inverse (the default) sends everything but the given routes through the tunnel; Basic sends
/// only the given routes.
/// </summary>
public enum SplitTunnelMode
{
    Inverse,
    Basic
}
