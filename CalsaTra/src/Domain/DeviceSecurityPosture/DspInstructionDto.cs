/*
 * Transfer object that wraps one DspInstruction in its Instruction property.
 */
namespace CalsaTra.Domain.DeviceSecurityPosture
{
    public class DspInstructionDto
    {
        public DspInstruction Instruction { get; set; }
    }
}
