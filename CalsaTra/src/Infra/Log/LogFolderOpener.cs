/*
 * Opens the application or service log folder when the matching command arrives. Each handler
 * passes the path given at construction to one helper, which starts the folder through the shell.
 * A Win32Exception from that start is logged as a warning rather than thrown.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain2.Log;
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace CalsaTra.Infra.Log
{
    public class LogFolderOpener : IListen<GoToAppLogsCmd>, IListen<GoToServiceLogsCmd>
    {
        private readonly ILog _log;
        private readonly string _appLogPath;
        private readonly string _serviceLogPath;

        /// <summary>
        /// The two paths are stored as given, with no check that they exist.
        /// </summary>
        public LogFolderOpener(ILog log, string appLogPath, string serviceLogPath)
        {
            _log = log;
            _appLogPath = appLogPath;
            _serviceLogPath = serviceLogPath;
        }

        public Task Handle(GoToServiceLogsCmd e)
        {
            return OpenFolder(_serviceLogPath);
        }

        public Task Handle(GoToAppLogsCmd e)
        {
            return OpenFolder(_appLogPath);
        }

        /// <summary>
        /// Process.Start with a folder path opens it in the shell's default folder view.
        /// </summary>
        private Task OpenFolder(string folderPath)
        {
            return SyncTask.Run(() =>
            {
                _log.Info($"Opening folder '{folderPath}'");
                try
                {
                    // Without shell execution a folder path is not an executable, so the start
                    // would fail.
                    Process.Start(new ProcessStartInfo(folderPath) { UseShellExecute = true });
                }
                catch (Win32Exception exception)
                {
                    // Only Win32Exception is caught; any other exception propagates.
                    _log.Warn($"Exception while opening folder '{folderPath}': {exception}");
                }
            });
        }
    }
}
