/*
 * Contracts to block non-VPN traffic and to lift that block temporarily, each paired with a
 * release call.
 */
namespace CalsaTra.Service.Domain.Firewall;

public interface IFirewall
{
    void BlockNonVpnTraffic(object sender);

    void ReleaseBlock(object sender);
}

public interface IFirewallTemporaryOff
{
    void TemporaryUnblockNonVpnTraffic(object sender);

    void ReleaseTemporaryUnblock(object sender);
}
