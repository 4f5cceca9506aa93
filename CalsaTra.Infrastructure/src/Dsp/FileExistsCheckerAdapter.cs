/*
 * Checks whether a file exists after expanding environment variables in its path, and runs the
 * check with Task.Run so callers can await it. If expansion throws, the error is logged and the
 * unexpanded path is checked instead.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.DeviceSecurityPosture.Checkers;

namespace CalsaTra.Infrastructure.Dsp {
    
    public class FileExistsCheckerAdapter : FileExistsChecker.IFileExistsCheckerAdapter {
        
        private readonly ILog _log;
        
        public FileExistsCheckerAdapter(ILog log) {
            _log = log;
        }

        public Task<bool> FileExists(string path) {
            return Task.Run(() => {
                return System.IO.File.Exists(ExpandEnvironmentVariables(path));
            });
        }

        private string ExpandEnvironmentVariables(string path) {
            try {
                return Environment.ExpandEnvironmentVariables(path);
            }
            catch (Exception ex) {
                _log.Error($"Failed to parse environment variables in path {path}", ex);
                return path;
            }
        }
    }
}
