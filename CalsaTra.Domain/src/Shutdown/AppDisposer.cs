/*
 * An IAppDisposer that receives the log, analytics, VPN and repository services. Its constructor
 * only stores them; the _released flag keeps its default of false.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Repository;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Vpn;

namespace CalsaTra.Domain.Shutdown
{
    public class AppDisposer : IAppDisposer
    {
        private readonly ILog _log;
        private readonly IAnalytics _analytics;
        private readonly IVpn _vpn;
        private readonly IRepository _repository;
        private bool _released;

        public AppDisposer(ILog log, IAnalytics analytics, IVpn vpn, IRepository repository)
        {
            _log = log;
            _analytics = analytics;
            _vpn = vpn;
            _repository = repository;
        }
    }
}
