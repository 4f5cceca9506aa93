/*
 * Base for VPN states, each with an active flag and an optional gateway ID.
 */
namespace CalsaTra.Main.VpnStates
{
    public abstract class VpnState
    {
        public abstract bool IsActive { get; }
        public string GatewayId { get; }

        protected VpnState(string gatewayId)
        {
            GatewayId = gatewayId;
        }
    }
}
