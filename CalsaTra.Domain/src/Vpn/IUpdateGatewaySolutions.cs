/*
 * Single-method contract returning a bool from TryMoveIfCurrentDisappeared.
 */
namespace CalsaTra.Domain.Vpn
{
    public interface IUpdateGatewaySolutions
    {
        bool TryMoveIfCurrentDisappeared();
    }
}
