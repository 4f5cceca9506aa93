/*
 * Announces the current rule list. None means DSP is off or the rules were withdrawn, and
 * DspCheckResultsSender then stops sending.
 */
using System.Collections.Generic;
using DalnoTro.Utils;
using CalsaTra.Domain.Api.Models.DeviceSecurityPosture;

namespace CalsaTra.Domain.DeviceSecurityPosture
{
    public class DspRulesChangedEvent
    {
        public DspRulesChangedEvent(Option<IEnumerable<DspRule>> rules)
        {
            Rules = rules;
        }

        public Option<IEnumerable<DspRule>> Rules { get; }
    }
}
