/*
 * Implements ILog over a Serilog Logger obtained from the instance provider at construction. Each
 * level writes the template "{Context}: {message}" with the optional exception. Context stays
 * "Unknown" until Init is called. Dispose disposes the logger itself. When the provider hands out
 * one cached instance, as SerilogInstanceProvider does, that ends logging for every adapter
 * sharing it.
 */
using CalsaTra.Common.Domain.Log;
using Serilog.Core;
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace CalsaTra.Common.Infra.Log
{
    public class SerilogAdapter : ILog
    {
        private readonly Logger? _logger;
        private string Context = "Unknown";

        public SerilogAdapter(ILogInstanceProvider<Logger?> logInstanceProvider)
        {
            // The logger is fetched once here, and the level methods use it without a null check.
            _logger = logInstanceProvider.Get();
        }

        public void Init(string context)
        {
            Context = context;
        }

        public void Info(string? message = null, Exception? exception = null)
        {
            _logger!.Information(exception, "{Context}: {message}", Context, message);
        }

        public void Warn(string? message = null, Exception? exception = null)
        {
            _logger!.Warning(exception, "{Context}: {message}", Context, message);
        }

        public void Error(string? message = null, Exception? exception = null)
        {
            _logger!.Error(exception, "{Context}: {message}", Context, message);
        }

        public void Fatal(string? message = null, Exception? exception = null)
        {
            _logger!.Fatal(exception, "{Context}: {message}", Context, message);
        }

        public Task Dispose() => SyncTask.Run(() => _logger!.Dispose());
    }
}
