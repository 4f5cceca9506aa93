/*
 * Makes sure the network adapter that the VPN SDK needs is present, as a startup init that App
 * does not wait for, with the SDK call run on a thread-pool thread.
 */
using System.Threading.Tasks;
using DalnoTro.OpenVPNNetworkSdk;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Domain.Vpn.Models;

namespace CalsaTra.Service.Infra.Vpn.OpenVpn;

public class EnsureTapAdapter : IInitAsync
{
    private readonly OpenVpnManager<ConnectionAttemptInfo> _openVpnManager;

    public EnsureTapAdapter(OpenVpnManager<ConnectionAttemptInfo> openVpnManager)
    {
        _openVpnManager = openVpnManager;
    }

    public bool InitMustBeAwaitedBeforeAppStart => false;
    public Task Init()
    {
        return Task.Run(() => _openVpnManager.EnsureTapAdapter());
    }
}
