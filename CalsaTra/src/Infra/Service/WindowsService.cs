/*
 * Restarts a named Windows service by running an elevated PowerShell Restart-Service command and
 * logging the process exit code as success, refused elevation or error.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain2.Service;
using DalnoTro.Utils;

namespace CalsaTra.Infra.Service
{
    public class WindowsService : IService
    {
        private readonly string _windowsServiceName;
        private readonly ILog _log;

        public WindowsService(string windowsServiceName, ILog log)
        {
            _windowsServiceName = windowsServiceName;
            _log = log;
        }

        public async Task Restart()
        {
            // Single quotes are doubled so the name stays inside the single-quoted PowerShell
            // literal, for example O'Svc becomes O''Svc; a null name interpolates as empty, giving
            // -Name ''.
            var escapedServiceName = _windowsServiceName?.Replace("'", "''").Replace("\"", "\\\"");
            var result = await new WinProcess().RunProcessAsAdmin("PowerShell", $"Restart-Service -Name '{escapedServiceName}'");
            switch (result)
            {
                case 0: _log.Info($"Restart-Service completed successfully"); break;
                case 1223: _log.Warn($"Restart-Service was not granted admin rights"); break; // Error 1223: the operation was canceled by the user.
                default: _log.Error($"Restart-Service got error code {result}"); break;
            }
        }
    }
}
