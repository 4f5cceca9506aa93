using System;
using System.Runtime.CompilerServices;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using DalnoTro.Utils;
using Void = DalnoTro.Utils.Void;

namespace CalsaTra.Service
{
    /// <summary>
    ///     This base class is inherited by classes that are being consumed by the app. Each call from the app is logged.
    ///     Whenever an underlying service method throws an exception, the exception is logged and re-thrown.
    ///     If the underlying exception is a domain exception, then it isn't logged, only re-thrown.
    /// </summary>
    public abstract class ExceptionLoggingServiceBase
    {
        protected readonly ILog Log;

        protected ExceptionLoggingServiceBase(ILog log)
        {
            Log = log;
        }

        protected void LogException(Action action, [CallerMemberName] string methodNameForLogging = null)
        {
            // Wraps the action as a function returning Void, so void and value-returning calls
            // share one logging path.
            LogException<Void>(() =>
            {
                action();
                return new Void();
            }, methodNameForLogging);
        }

        protected T LogException<T>(Func<T> func, [CallerMemberName] string methodNameForLogging = null)
        {
            // The filter lets DomainException pass unlogged; any other exception is logged once
            // and rethrown. If func throws, "Returning to app" is never written.
            try
            {
                Log.Info($"App calling {methodNameForLogging}");
                T result = func();
                Log.Info($"Returning to app ({methodNameForLogging})");
                return result;
            }
            catch (Exception e) when (!(e is DomainException))
            {
                Log.Error("Logging and rethrowing uncaught exception while app called " + methodNameForLogging, e);
                // A bare throw keeps the original stack trace.
                throw;
            }
        }
    }
}
