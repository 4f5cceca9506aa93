/*
 * Adapts a Microsoft.Extensions.Logging ILogger to this codebase's ILog. Critical and Error map to
 * Error, Warning maps to Warn, and Trace is dropped. All other levels go to Info, but only when
 * debug logging was enabled at construction. Each message is prefixed with its level and event id.
 * IsEnabled always answers true, so all filtering happens inside Log. Scopes are accepted but
 * carry nothing.
 */
using Microsoft.Extensions.Logging;
using CalsaTra.Common.Domain.Log;
using System;

namespace CalsaTra.Common.Infra.Communication
{
    public class NcpLogAdapter : ILogger
    {
        private readonly ILog _log;
        private readonly bool _enableDebugLog;

        public NcpLogAdapter(ILog log, bool enableDebugLog)
        {
            _log = log;
            _enableDebugLog = enableDebugLog;
        }

        public IDisposable BeginScope<TState>(TState state) => new MockState<int>();

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            switch(logLevel)
            {
                case LogLevel.Critical:
                case LogLevel.Error:
                    _log.Error(Format(logLevel, eventId, formatter(state, exception)), exception);
                    break;
                case LogLevel.Warning:
                    _log.Warn(Format(logLevel, eventId, formatter(state, exception)), exception);
                    break;
                case LogLevel.Trace:
                    break;
                // Covers Debug, Information and None. The exception is used only by the formatter
                // here, not passed to Info.
                default:
                    if (_enableDebugLog)
                    { 
                        _log.Info(Format(logLevel, eventId, formatter(state, exception)));
                    }
                    break;
            }
        }

        /// <summary>
        /// For example, a Warning with event id 0 and text "x" becomes "LogLevel: Warning |
        /// EventId: 0. | x".
        /// </summary>
        private string Format(LogLevel logLevel, EventId eventId, string message) =>
            $"LogLevel: {logLevel} | EventId: {eventId}. | {message}";

        /// <summary>
        /// Returned by every BeginScope call. Disposing it does nothing, so scope state is
        /// discarded.
        /// </summary>
        private class MockState<T> : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
