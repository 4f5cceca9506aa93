/*
 * Reads and deletes SettingsConfig.ini in the directory of the executing assembly, parsing each
 * line with the injected parser. Both operations run through one shared Retry, configured for five
 * retries on IOException with 500 ms pauses and warnings written to the log. When an exception
 * escapes the retry, it is logged as a warning. Read then returns None, and Delete simply
 * completes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Settings.ExternallyManagedConfigSettings;

namespace CalsaTra.Infrastructure.ExternallyManagedConfigSettings {
    public class FileExternallyManagedConfig : IExternallyManagedConfig {
        private readonly Retry _retry;
        private readonly string _fileName;
        private readonly ILog _log;
        private readonly IExternallyManagedConfigParser _configParser;

        public FileExternallyManagedConfig(ILog log, IExternallyManagedConfigParser configParser) {
            _fileName = "SettingsConfig.ini";
            
            _log = log;
            _configParser = configParser;

            // Only IOException is listed for retry, so exceptions of other types are not retried.
            _retry = new Retry()
                .SetNumOfRetries(5)
                .SetSleepInBetween(TimeSpan.FromMilliseconds(500))
                .RetryOn(ex => ex is IOException)
                .WithLog(log.Warn);
        }

        public async Task<Option<IEnumerable<(string key, string value, bool isForced)>>> Read() {
            try {
                var iniFilePath = GetExecutingPath(_fileName);
                return await _retry.ThrowIfAllFail(async () => {
                    // A missing file is not an error and yields None. An existing file with no
                    // usable lines instead gives an Option holding an empty list.
                    if (File.Exists(iniFilePath)) {
                        return await ParseFile(iniFilePath);
                    }

                    return Option<IEnumerable<(string key, string value, bool isForced)>>.None;
                });
            } catch (Exception ex) {
                _log.Warn($"Failed to read file {_fileName}.", ex);
                return Option<IEnumerable<(string key, string value, bool isForced)>>.None;
            }
        }

        public Task Delete()
        {
            return Task.Run(() =>
            {
                try
                {
                    var iniFilePath = GetExecutingPath(_fileName);

                    // The retry runs synchronously inside Task.Run, so any pauses between attempts
                    // happen on a pool thread rather than the caller's.
                    _retry.ThrowIfAllFail(() =>
                    {
                        if (File.Exists(iniFilePath))
                        {
                            File.Delete(iniFilePath);
                        }
                    });
                }
                catch (Exception ex)
                {
                    _log.Warn($"Failed to delete file {_fileName}.", ex);
                }
            });
        }

        private async Task<Option<IEnumerable<(string key, string value, bool isForced)>>> ParseFile(string filePath) {
            // ToList forces the parsing, and the parser's warnings, to happen inside Task.Run
            // rather than later when the caller enumerates the result.
            var settings = await Task.Run(() => File.ReadAllLines(filePath)
                .Select(_configParser.ParseLine)
                .Where(o => o.HasValue)
                .Select(o => o.Value)
                .ToList());

            return (Option<IEnumerable<(string key, string value, bool isForced)>>)settings;
        }

        private static string GetExecutingPath(string fileName) {
            // The path comes from the executing assembly's location, not the working directory, so
            // the file is found wherever the process was started from.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
        }
    }
}
