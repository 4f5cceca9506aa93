/*
 * Device posture decision; Allow is 0, so default(DspInstruction) is Allow, not Unknown.
 */
namespace CalsaTra.Domain.DeviceSecurityPosture
{
    public enum DspInstruction
    {
        Allow,
        Block,
        Unknown,
    }
}
