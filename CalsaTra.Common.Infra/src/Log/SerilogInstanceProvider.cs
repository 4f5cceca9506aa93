/*
 * Builds one Serilog file logger on the first Get call and caches it in _instance, so later calls
 * return the same logger. The file rolls daily, keeps every level, and can also roll on the size
 * limit from Options. A header naming the app version is written at the start of each file.
 */
using System;
using CalsaTra.Common.Domain.Log;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.File.Header;

namespace CalsaTra.Common.Infra.Log
{
    public class SerilogInstanceProvider : ILogInstanceProvider<Logger?>
    {
        public class Options
        {
            /// <summary>
            /// rollOnFileSizeLimit defaults to false. In that case, reaching a size limit stops
            /// writes to the current file until the next daily roll.
            /// </summary>
            public Options (string logPath, long? fileSizeLimitBytes, int? retainedFileCountLimit, bool rollOnFileSizeLimit = false)
            {
                LogPath = logPath;
                FileSizeLimitBytes = fileSizeLimitBytes;
                RetainedFileCountLimit = retainedFileCountLimit;
                RollOnFileSizeLimit = rollOnFileSizeLimit;
            }

            public string LogPath { get; }
            public long? FileSizeLimitBytes { get; }
            public bool RollOnFileSizeLimit { get; }
            /// <summary>
            /// A null value here, like a null FileSizeLimitBytes, is passed to Serilog, which
            /// treats it as no limit.
            /// </summary>
            public int? RetainedFileCountLimit { get; }
        }

        private readonly Options _options;
        private readonly Version _version;
        private Logger? _instance;

        public SerilogInstanceProvider( Options options, Version version )
        {
            _options = options;
            _version = version;
        }

        /// <summary>
        /// With shared set to false, the file is opened by this process alone. The template prints
        /// the timestamp with milliseconds and UTC offset, then a three-letter upper-case level
        /// such as INF, then the message with strings rendered literally.
        /// </summary>
        public Logger Get() => _instance ??= new LoggerConfiguration()
            .WriteTo.File(
                _options.LogPath,
                shared: false,
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                restrictedToMinimumLevel: LogEventLevel.Verbose,
                fileSizeLimitBytes: _options.FileSizeLimitBytes,
                rollingInterval: RollingInterval.Day,
                rollOnFileSizeLimit: _options.RollOnFileSizeLimit,
                retainedFileCountLimit: _options.RetainedFileCountLimit,
                hooks: new HeaderWriter($"Starting log file. App version {_version}"))
            .CreateLogger();
    }
}
