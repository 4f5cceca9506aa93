/*
 * Deletes the settings INI file that sits next to the executing assembly. The delete is retried on
 * IOException, with five retries 500 ms apart. If it still fails, the failure is logged as a
 * warning and never thrown.
 */
using System;
using System.IO;
using System.Reflection;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Service.Domain.ExternallyManagedConfig;

namespace CalsaTra.Service.Infra.ExternallyManagedConfig
{
    public class FileExternallyManagedConfig : IExternallyManagedConfig
    {
        private readonly string _fileName;
        private readonly ILog _log;
        private readonly Retry _retry;

        public FileExternallyManagedConfig(ILog log)
        {
            _fileName = "SettingsConfig.ini";
            _log = log;
            // Only IOException triggers a retry, and each failed attempt is logged through
            // log.Warn.
            _retry = new Retry().SetNumOfRetries(5).SetSleepInBetween(TimeSpan.FromMilliseconds(500))
                .RetryOn((ex) => ex is IOException).WithLog(log.Warn);
        }

        public void Delete()
        {
            try
            {
                var iniFilePath = GetExecutingPath(_fileName);
                _retry.ThrowIfAllFail(() =>
                {
                    // A missing file is treated as success, so calling Delete twice does no harm.
                    if (File.Exists(iniFilePath))
                    {
                        File.Delete(iniFilePath);
                    }
                    return;
                });
            }
            catch (Exception ex)
            {
                _log.Warn($"Failed to delete file {this._fileName}.", ex);
            }
        }
        /// <summary>
        /// Location is the assembly file path, so the file is looked for in the assembly's
        /// directory, not the current working directory.
        /// </summary>
        private static string GetExecutingPath(string fileName) =>
            Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
    }
}
