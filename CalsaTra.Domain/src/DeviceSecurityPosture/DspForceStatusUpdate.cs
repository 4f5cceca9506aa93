/*
 * Refreshes the posture rules from the API and then forces a check-results send, strictly in that
 * order. Both get CancellationToken.None, though the send still stops on logout through its
 * session token.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;

namespace CalsaTra.Domain.DeviceSecurityPosture
{
    public class DspForceStatusUpdate : IDspForceStatusUpdate
    {
        private readonly IDspRules _dspRules;
        private readonly IDspCheckResultsSender _dspCheck;

        public DspForceStatusUpdate(IDspRules dspRules, IDspCheckResultsSender dspCheck)
        {
            _dspRules = dspRules;
            _dspCheck = dspCheck;
        }

        public async Task ForceRefresh()
        {
            await _dspRules.ForceRefresh(System.Threading.CancellationToken.None);
            await _dspCheck.ForceSend(System.Threading.CancellationToken.None);
        }
    }
}
