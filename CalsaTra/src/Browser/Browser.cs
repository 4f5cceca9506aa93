using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain2.Browser;
using DalnoTro.Utils;

namespace CalsaTra.Browser
{
    /// <summary>
    /// Opens every URL command, the login redirects included, in the default browser. A launch
    /// failure is logged; it reaches the publisher only when the command asks for it.
    /// </summary>
    public class Browser : IListen<GoToUrlCmdBase>
    {
        private readonly IUriLauncher _uriLauncher;
        private readonly ILog _log;

        public Browser(IUriLauncher uriLauncher, ILog log)
        {
            _uriLauncher = uriLauncher;
            _log = log;
        }

        public Task Handle(GoToUrlCmdBase e)
        {
            return SyncTask.Run(() =>
            {
                try
                {
                    _uriLauncher.Launch(e.Uri);
                }
                catch (Exception ex)
                {
                    var error = new CouldntOpenBrowserException($"Could not open {e.Uri} in a browser.", ex, _log.Warn);
                    if (e.ReThrowException)
                    {
                        throw error;
                    }
                }
            });
        }
    }
}
