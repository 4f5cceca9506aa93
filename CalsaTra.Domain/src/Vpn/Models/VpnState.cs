namespace CalsaTra.Domain.Vpn.Models
{
    /// <summary>
    /// Unknown is what an adapter reports while it has no connection to speak of.
    /// </summary>
    public enum VpnState
    {
        Disconnected,
        Connecting,
        Connected,
        Unknown
    }
}
