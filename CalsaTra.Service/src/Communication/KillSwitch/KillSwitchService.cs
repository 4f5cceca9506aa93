/*
 * Lets clients switch the firewall's block on non-VPN traffic on and off through one shared
 * service instance. Both calls go through LogException along with the method's name, and disposing
 * the service releases the block.
 */
using System;
using System.ServiceModel;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.ServiceContracts.KillSwitch;
using CalsaTra.Service.Domain.Firewall;

namespace CalsaTra.Service.Communication.KillSwitch
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class KillSwitchService : ExceptionLoggingServiceBase, IKillSwitchService
    {
        private readonly IFirewall _firewall;

        public KillSwitchService(IFirewall firewall, ILog log) : base(log)
        {
            _firewall = firewall;
        }

        public void BlockNonVpnTraffic()
        {
            // Passes this service instance to the firewall. ReleaseBlock receives the same
            // instance, both when a client stops blocking and when the service is disposed.
            LogException(() => _firewall.BlockNonVpnTraffic(this), nameof(BlockNonVpnTraffic));
        }

        public void StopBlockingTraffic()
        {
            LogException(() => _firewall.ReleaseBlock(this), nameof(StopBlockingTraffic));
        }
        
        protected override void UnsafeDispose()
        {
            _firewall.ReleaseBlock(this);
        }
    }
}
