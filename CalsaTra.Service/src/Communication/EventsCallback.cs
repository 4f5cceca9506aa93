/*
 * Keeps the WCF duplex callback channels that clients register and calls a method on all of them.
 * Register takes the callback channel of the current operation, adds it to _callbacks and hooks
 * its Closed event, so OnClosed removes it when the connection ends. _collectionLock guards the
 * list. When the list goes from empty to one channel, or from one channel to empty, a
 * HasAtLeastOneListenerChanged event is queued on _eventsQueue. SafeCall works on a snapshot of
 * the list and logs communication failures from a channel instead of throwing them. Register needs
 * OperationContext.Current, so it must run inside a service operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceModel;
using System.Text;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.Service.Communication
{
    /// <summary>
    /// T is the callback contract. Register casts each channel to ICommunicationObject, so the
    /// channels for T must implement it.
    /// </summary>
    public abstract class EventsCallback<T>
    {
        protected readonly ILog Log;

        private readonly List<T> _callbacks = new List<T>();
        private readonly object _collectionLock = new object();

        /// <summary>
        /// The listener-changed events are handed to this queue rather than raised while
        /// _collectionLock is held.
        /// </summary>
        private readonly BlockingTaskRunQueue<bool> _eventsQueue = new BlockingTaskRunQueue<bool>();

        public EventsCallback(ILog log)
        {
            Log = log;
        }

        public event EventHandler<bool> HasAtLeastOneListenerChanged;

        public void Register()
        {
            Log.Info("Registering new callback");
            var channel = OperationContext.Current.GetCallbackChannel<T>();
            lock (_collectionLock)
            {
                var communicationObject = (ICommunicationObject)channel;
                // Removing the handler before adding it means a channel registered twice still has
                // only one Closed handler.
                communicationObject.Closed -= OnClosed;
                communicationObject.Closed += OnClosed;
                // A channel that is already closing or closed may have raised Closed already, so
                // it is not added and its handler is removed.
                if (communicationObject.State is CommunicationState.Closing or CommunicationState.Closed)
                {
                    Log.Info("Registration canceled. Channel is closed");
                    communicationObject.Closed -= OnClosed;
                    return;
                }

                _callbacks.Add(channel);
                // A count of exactly one after the add means the list was empty before, so
                // listeners are told that a listener now exists.
                if (_callbacks.Count == 1)
                {
                    _eventsQueue.Enqueue(FireHasAtLeastOneListenerChangedEvent, true);
                }
            }

            Log.Info("Registered new callback");
        }

        /// <summary>
        /// The expression must be a single method call on the callback, for example c =&gt;
        /// c.OnStateChanged(x, y). Its arguments are evaluated once to build the log text, and then
        /// the whole call runs against each registered channel.
        /// </summary>
        protected void SafeCall(Expression<Action<T>> callbackMethodExpression)
        {
            // A null expression, or a body that is not a method call, throws before any channel is
            // called.
            if (callbackMethodExpression?.Body is not MethodCallExpression methodCall)
            {
                throw new ArgumentException("Method call expected", nameof(callbackMethodExpression));
            }

            StringBuilder callbackArgsLog = ParseArgsForLog(methodCall.Arguments) ??
                                            throw new ArgumentException(
                                                "All arg expected to be expressions accessing fields (method args)", nameof(callbackMethodExpression));

            List<T> callbacksCopy;
            lock (_collectionLock)
            {
                // The snapshot lets the calls run outside the lock, so OnClosed can remove a
                // channel while the loop is running.
                callbacksCopy = _callbacks.ToList();
            }

            foreach (T callback in callbacksCopy)
            {
                try
                {
                    Log.Info($"Calling {methodCall.Method.Name}({callbackArgsLog})");
                    // The expression is compiled again for every channel in the loop.
                    callbackMethodExpression.Compile().Invoke(callback);
                    Log.Info($"Completed {methodCall.Method.Name}()");
                }
                catch (Exception ex) when (IsCommunicationException(ex))
                {
                    // A transport failure on one channel is logged as a warning, and the loop goes
                    // on to the next channel. Exceptions that match neither catch leave the loop
                    // and are thrown to the caller.
                    Log.Warn($"Communication exception while calling {methodCall.Method.Name}()", ex);
                }
                catch (FaultException ex)
                {
                    // FaultException derives from CommunicationException, but
                    // IsCommunicationException excludes it, so a fault sent back by a client is
                    // logged here as an error.
                    Log.Error($"Exception from client while calling {methodCall.Method.Name}()", ex);
                }
            }
        }

        /// <summary>
        /// Runs through _eventsQueue. An exception thrown by a subscriber is logged and does not
        /// propagate.
        /// </summary>
        private void FireHasAtLeastOneListenerChangedEvent(bool newValue)
        {
            try
            {
                HasAtLeastOneListenerChanged?.Invoke(this, newValue);
            }
            catch (Exception ex)
            {
                Log.Error("Exception in thread sending HasAtLeastOneListenerChanged events", ex);
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            if (sender is ICommunicationObject communicationObject)
            {
                // The handler is removed first so that the channel object no longer refers back to
                // this instance.
                communicationObject.Closed -= OnClosed;
            }
            lock (_collectionLock)
            {
                Log.Info("Removing callback");
                // The false event fires only when a channel was actually removed and the list is
                // now empty. A channel whose registration was cancelled does not trigger it.
                if (_callbacks.Remove((T)sender) && _callbacks.Count == 0)
                {
                    _eventsQueue.Enqueue(FireHasAtLeastOneListenerChangedEvent, false);
                }
            }
        }

        /// <summary>
        /// Each argument expression is wrapped in a lambda that returns object, compiled and
        /// invoked, so captured variables are read at this point. For the arguments (state,
        /// "alice") the result is "VpnConnection: &lt;state.ToString()&gt;; String: &lt;hash&gt;".
        /// </summary>
        private static StringBuilder ParseArgsForLog(IReadOnlyCollection<Expression> args)
        {
            StringBuilder result = new StringBuilder();
            foreach (Expression arg in args)
            {
                var argValue = Expression.Lambda<Func<object>>(Expression.Convert(arg, typeof(object)))
                    .Compile()
                    .Invoke();
                result.Append(arg.Type.Name);
                result.Append(": ");
                if (argValue is string argAsString)
                {
                    // The text of a string argument is not logged; only its hash code is written.
                    result.Append(argAsString.GetHashCode());
                }
                else
                {
                    result.Append(argValue ?? "<null>");
                }

                result.Append("; ");
            }

            if (result.Length > 0)
            {
                // This drops the trailing "; " after the last argument. With no arguments the
                // builder stays empty.
                result.Length -= 2;
            }

            return result;
        }

        /// <summary>
        /// TimeoutException, ObjectDisposedException and any CommunicationException other than
        /// FaultException count as transport failures.
        /// </summary>
        private static bool IsCommunicationException(Exception ex)
        {
            return ex
                switch
                {
                    CommunicationException when ex is not FaultException => true,
                    TimeoutException => true,
                    ObjectDisposedException => true,
                    _ => false
                };
        }
    }
}
