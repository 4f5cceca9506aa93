/*
 * Base class for service implementations that wraps each operation in logging. LogException logs
 * the call and the return. It logs and rethrows any exception that is not a DomainException. A
 * subclass can turn a DomainException into a WCF FaultException by overriding
 * TranslateToWcfException. Dispose calls the subclass's UnsafeDispose and logs any exception it
 * throws instead of passing it on.
 */
using System;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.ServiceContracts;

namespace CalsaTra.Service.Communication
{
    public abstract class ExceptionLoggingServiceBase : IDisposable
    {
        protected readonly ILog Log;

        protected ExceptionLoggingServiceBase(ILog log)
        {
            Log = log;
        }

        protected abstract void UnsafeDispose();

        public void Dispose()
        {
            try
            {
                UnsafeDispose();
            }
            catch (Exception ex)
            {
                Log.Error($"Exception while disposing {GetType().Name}", ex);
            }
        }

        /// <summary>
        /// Adapts an action to the generic overload by returning a Void value. CallerMemberName
        /// fills in the name of the calling service method for the log.
        /// </summary>
        protected void LogException(Action action, [CallerMemberName] string methodNameForLogging = null)
        {
            this.LogException(() =>
            {
                action();
                return new DalnoTro.Utils.Void();
            }, methodNameForLogging);
        }

        protected T LogException<T>(Func<T> func, [CallerMemberName] string methodNameForLogging = null)
        {
            try
            {
                Log.Info($"App calling {methodNameForLogging}");
                var result = func();
                Log.Info($"Returning to app ({methodNameForLogging})");
                return result;
            }
            catch (Exception ex) when (ex is not DomainException)
            {
                Log.Error($"Logging and rethrowing uncaught exception while app called {methodNameForLogging}", ex);
                throw;
            }
            catch (DomainException ex) when (TranslateToWcfException(ex, out FaultException exResult))
            {
                // A DomainException is caught here only when the translation returns true.
                // Otherwise it propagates unchanged and is not logged, because the first catch
                // excludes it.
                throw exResult;
            }
        }

        /// <summary>
        /// By default nothing is translated, so DomainException reaches the caller as it is.
        /// </summary>
        protected virtual bool TranslateToWcfException(DomainException ex, out FaultException exResult)
        {
            exResult = null;
            return false;
        }
    }
}
