/*
 * The idle state, with no gateway ID and not active.
 */
namespace CalsaTra.Main.VpnStates
{
    public class DisconnectedVpnState : VpnState {
        public DisconnectedVpnState() : base(null) {
        }

        public override bool IsActive => false;
    }
}
