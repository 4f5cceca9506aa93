/*
 * Supplies NcpLogAdapter loggers to Microsoft.Extensions.Logging. Each CreateLogger call takes a
 * new ILog from the delegate, names it after the category, and wraps it with the shared debug
 * flag. Added providers are ignored, and Dispose releases nothing.
 */
using CalsaTra.Common.Domain.Log;
using Microsoft.Extensions.Logging;
using System;

namespace CalsaTra.Common.Infra.Communication
{
    public class NcpLoggerFactory : ILoggerFactory
    {
        private readonly Func<ILog> _logFactory;
        private readonly bool _enableDebugLog;

        public NcpLoggerFactory(Func<ILog> logFactory, bool enableDebugLog)
        {
            _logFactory = logFactory;
            _enableDebugLog = enableDebugLog;
        }

        public void AddProvider(ILoggerProvider? provider) { }

        public ILogger CreateLogger(string categoryName)
        {
            var log = _logFactory.Invoke();
            log.Init(categoryName);

            return new NcpLogAdapter(log, _enableDebugLog);
        }

        public void Dispose() { }
    }
}
