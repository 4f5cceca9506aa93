/*
 * Restarts a Windows service by running PowerShell's Restart-Service through
 * WinProcess.RunProcessAsAdmin, then logs the result according to the process exit code.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Service;
using DalnoTro.Utils;

namespace CalsaTra.Infrastructure.Service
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
            var exitCode = await new WinProcess().RunProcessAsAdmin("PowerShell", $"Restart-Service {QuoteForPowerShell(_windowsServiceName)}");

            // Zero means success, ERROR_CANCELLED is logged as admin rights being refused, and any
            // other code is logged as an error with its value.
            if (exitCode == 0)
            {
                _log.Info("Restart-Service completed successfully");
            }
            else if (exitCode == (int)Win32ErrorCode.ERROR_CANCELLED)
            {
                _log.Warn("Restart-Service was not granted admin rights");
            }
            else
            {
                _log.Error($"Restart-Service got error code {exitCode}");
            }
        }

        /// <summary>
        /// Wraps the name in single quotes, doubling embedded single quotes and backslash-escaping
        /// double quotes, and null gives ''. Example: My'Svc becomes 'My''Svc'.
        /// </summary>
        private static string QuoteForPowerShell(string? value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''").Replace("\"", "\\\"") + "'";
        }
    }
}
