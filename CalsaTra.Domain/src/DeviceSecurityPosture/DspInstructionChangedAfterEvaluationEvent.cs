/*
 * Carries the instruction produced by a device evaluation and whether DSP is enabled. DspBlocking
 * uses the flag to decide whether a first value expires cached credentials and gateways.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.AppContext;
using CalsaTra.Domain.Repository;

namespace CalsaTra.Domain.DeviceSecurityPosture
{
    public class DspInstructionChangedAfterEvaluationEvent
    {
        public DspInstructionChangedAfterEvaluationEvent(DspInstruction newValue, bool isDspEnabled)
        {
            NewValue = newValue;
            IsDspEnabled = isDspEnabled;
        }

        public DspInstruction NewValue { get; }
        public bool IsDspEnabled { get; }
    }
}
