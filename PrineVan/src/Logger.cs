using System;
using System.Collections.Generic;
using System.Linq;

namespace PrineVan
{
    public readonly record struct LogField(string Name, string Value);

    /// <summary>
    /// Hands this library's own log lines to the host's OnLogEvent handler, in the engine's form.
    /// </summary>
    internal static class Logger
    {
        internal static Action<ulong, LogLevel, string, string, List<LogField>> Sink { get; set; }

        public static void LogError(string sourceModule, string message, List<LogField> fields)
        {
            ulong now = (ulong)DateTimeToNanosecondsConverter.ToNanoseconds(DateTime.UtcNow);
            Sink?.Invoke(now, LogLevel.Error, sourceModule, message, fields);
        }

        public static List<LogField> Fields(params (string name, string value)[] fields)
        {
            return fields.Select(f => new LogField(f.name, f.value)).ToList();
        }
    }
}
