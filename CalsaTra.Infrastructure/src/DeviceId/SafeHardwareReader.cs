/*
 * Runs a hardware read on the thread pool and waits at most three seconds for it. A timeout or any
 * exception is logged and turned into null, so callers only ever see a value or null.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.Infrastructure.DeviceId
{
    public static class SafeHardwareReader
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(3);

        public static T ReadWithTimeout<T>(ILog log, string name, Func<T> read) where T : class
        {
            try
            {
                var reader = Task.Run(read);
                // On timeout the read task is not cancelled: it keeps running, and its eventual
                // result is discarded.
                if (!reader.Wait(Timeout))
                {
                    log.Warn($"{name} did not answer in {Timeout.TotalSeconds:0}s, skipping it");
                    return null;
                }

                // An exception thrown by read reaches the catch below as the AggregateException
                // raised by Wait.
                return reader.Result;
            }
            catch (Exception exception)
            {
                log.Error("Exception while reading " + name, exception);
                return null;
            }
        }
    }
}
