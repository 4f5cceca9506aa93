using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Repository;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Vpn;

namespace CalsaTra.Domain.Shutdown
{
    /// <summary>
    /// Releases the VPN connection, analytics and repository once, when the app shuts down.
    /// </summary>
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

        /// <summary>
        /// Runs once: disconnects the VPN, then flushes analytics, then closes the repository
        /// and the log. A failing step is logged and does not stop the ones after it.
        /// </summary>
        public void ReleaseResources()
        {
            if (_released)
                return;

            _released = true;

            Release("VPN", _vpn.Disconnect);
            Release("analytics", _analytics.Dispose);
            Release("repository", _repository.Dispose);
            Release("log", _log.Dispose);
        }

        private void Release(string name, Func<Task> release)
        {
            try
            {
                release().GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                _log.Error($"Failed to release {name}.", e);
            }
        }
    }
}
