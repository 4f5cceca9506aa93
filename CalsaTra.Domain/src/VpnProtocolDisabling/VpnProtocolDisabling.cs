/*
 * At startup, merges the protocols disabled by the installer with those disabled by the
 * environment. If any remain, it logs them and publishes one DisabledVpnProtocolsChangedEvent.
 * Otherwise it publishes nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Settings.Protocol;

namespace CalsaTra.Domain.VpnProtocolDisabling
{
    public class VpnProtocolDisabling : IInitAsync
    {
        private readonly IDisabledFromInstaller _disabledFromInstaller;
        private readonly IDisabledBecauseOfEnvironment _disabledBecauseOfEnvironment;
        private readonly IEvents _events;
        private readonly ILog _log;

        public VpnProtocolDisabling(IDisabledFromInstaller disabledFromInstaller, IDisabledBecauseOfEnvironment disabledBecauseOfEnvironment, IEvents events, ILog log)
        {
            _disabledFromInstaller = disabledFromInstaller;
            _disabledBecauseOfEnvironment = disabledBecauseOfEnvironment;
            _events = events;
            _log = log;
        }

        public bool InitMustBeAwaitedBeforeAppStart => false;
        
        public async Task Init()
        {
            var disabledByInstaller = await _disabledFromInstaller.GetDisabledProtocols();
            var disabledBecauseOfEnvironment = _disabledBecauseOfEnvironment.GetDisabledProtocols();
            // Union drops duplicates and keeps the environment entries first. For example,
            // environment [X] and installer [Y, X] give [X, Y].
            var disabledTechnologies = disabledBecauseOfEnvironment.Union(disabledByInstaller).ToArray();
            // With no disabled protocols, no event is sent, so listeners keep their current state.
            if (!disabledTechnologies.Any())
            {
                return;
            }
            _log.Info($"Disabling VpnProtocols: {string.Join(",", disabledTechnologies)}");
            _events.PublishAndForget(new DisabledVpnProtocolsChangedEvent(disabledTechnologies));
        }

        /// <summary>
        /// The environment source answers synchronously. The installer source is awaited.
        /// </summary>
        public interface IDisabledBecauseOfEnvironment
        {
            IEnumerable<VpnTechnology> GetDisabledProtocols();
        }
        
        public interface IDisabledFromInstaller
        {
            Task<IEnumerable<VpnTechnology>> GetDisabledProtocols();
        }
    }
    
}
