/*
 * Selects how ValsaLiaManager.Connect builds allowed IPs: Default uses the routes, Inverse ignores
 * them.
 */
namespace DalnoTro.ValsaLiaNetworkSdk;

public enum SplitTunnelMode
{
    Default,
    Inverse
}
