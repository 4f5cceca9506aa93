/*
 * Base for listeners that bind app messages to handlers on a messaging server and run each handler
 * on the main thread, with call logging. A derived class registers its handlers in Subscribe,
 * which the constructor calls. Handlers wrap their work in RunOnMainThread or
 * SafelyRunOnMainThread, and both funnel into LogException. The Run variants rethrow failures,
 * with domain errors translated to contract exceptions, while the Safely variants log failures and
 * return default.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.Exceptions;
using Void = DalnoTro.Utils.Void;

namespace CalsaTra.Service.Communication
{
    public abstract class ExceptionLoggingContextualNcpListenerBase : INeedToBeResolved
    {
        protected readonly ILog Log;
        private readonly IMainThread _mainThread;

        /// <summary>
        /// Called from the base constructor before the derived constructor body runs, so any
        /// derived field assigned there is still unset at this point. Registering method groups is
        /// harmless because a handler only reads those fields when a message arrives.
        /// </summary>
        protected abstract void Subscribe(IMessagingServer messaging);

        protected ExceptionLoggingContextualNcpListenerBase(IMainThread mainThread, ILog log, IMessagingServer messagingServer)
        {
            _mainThread = mainThread;

            Log = log;

            Subscribe(messagingServer);
        }

        protected Task<R> RunOnMainThread<R>(Func<Task<R>> func, [CallerMemberName] string methodNameForLogging = null)
            => LogException(func, methodNameForLogging);

        protected Task SafelyRunOnMainThread(Func<Task> func, [CallerMemberName] string methodNameForLogging = null)
            => LogException(async () =>
            {
                await func();

                return Void.Singleton;
            }, methodNameForLogging, false);

        protected Task RunOnMainThread(Func<Task> func, [CallerMemberName] string methodNameForLogging = null)
            => LogException(async () =>
            {
                await func();

                return Void.Singleton;
            }, methodNameForLogging);

        protected Task SafelyRunOnMainThread(Action action, [CallerMemberName] string methodNameForLogging = null)
            => LogException(() =>
            {
                action();

                return Task.FromResult(Void.Singleton);
            }, methodNameForLogging, false);

        /// <summary>
        /// The two info lines are written on the main thread around func; for example, a handler
        /// named VerifySms logs "App calling VerifySms" and then "Returning to app (VerifySms)".
        /// With rethrow false, both catches return default(R), so a Safely caller gets the same
        /// result on failure as a call that returned nothing.
        /// </summary>
        private async Task<R> LogException<R>(Func<Task<R>> func, [CallerMemberName] string methodNameForLogging = null, bool rethrow = true)
        {
            try
            {
                var result = await _mainThread.InvokeAsync(async () =>
                {
                    Log.Info($"App calling {methodNameForLogging}");

                    var result = await func();

                    Log.Info($"Returning to app ({methodNameForLogging})");

                    return result;
                });

                return result;
            }
            catch (DomainException e)
            {
                Log.Info($"Call to {methodNameForLogging} ended in {e.GetType()}.");

                // A DomainException never leaves as itself, only as the ServerHandledException
                // built by TranslateToKnownContractsException.
                if (rethrow)
                    throw TranslateToKnownContractsException(e);

                return default;
            }
            catch (Exception e) when (!(e is DomainException))
            {
                Log.Error($"Logging and rethrowing uncaught exception while app called {methodNameForLogging}", e);

                if (rethrow)
                    throw e;

                return default;
            }
        }

        /// <summary>
        /// A derived listener can override this to choose its own contract exception; by default
        /// MapHelper.Map decides.
        /// </summary>
        protected virtual ServerHandledException TranslateToKnownContractsException(DomainException ex) => MapHelper.Map(ex);
    }
}
