using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Repository;
using CalsaTra.Domain.Analytics;

namespace CalsaTra.Domain2.Shutdown;

/// <summary>
/// Releases analytics, the repository and the log once, when the app shuts down. The VPN
/// connection belongs to the service and stays as it is.
/// </summary>
public class AppDisposer : IAppDisposer
{
    private readonly ILog _log;
    private readonly IAnalytics _analytics;
    private readonly IRepository _repository;
    private bool _released;

    public AppDisposer(ILog log, IAnalytics analytics, IRepository repository)
    {
        _log = log;
        _analytics = analytics;
        _repository = repository;
    }

    /// <summary>
    /// A failing step is logged and does not stop the ones after it.
    /// </summary>
    public void ReleaseResources()
    {
        if (_released)
            return;

        _released = true;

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
