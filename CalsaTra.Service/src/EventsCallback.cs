/*
 * Keeps a list of duplex client callback channels, shared across threads, and invokes a method on
 * each of them. Register takes the current operation's callback channel, adds it, and hooks its
 * Closed event so that OnClosed drops it again; both work under _collectionLock. SafeCall works on
 * a snapshot of the list and calls a method expression on every channel. It logs the arguments and
 * absorbs communication and fault errors per channel. Changes between zero channels and at least
 * one are announced through HasAtLeastOneListenerChanged via _eventsQueue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.ServiceModel;
using System.Text;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.Service
{
    public abstract class EventsCallback<T>
    {
        protected readonly ILog Log;

        /// <summary>
        /// Every member that reads or writes this list does so under _collectionLock.
        /// </summary>
        private readonly List<T> _callbacks = new List<T>();
        private readonly object _collectionLock = new object();
        /// <summary>
        /// Listener-change notifications are handed to this queue instead of being raised while the
        /// lock is held.
        /// </summary>
        private readonly BlockingTaskRunQueue<bool> _eventsQueue = new BlockingTaskRunQueue<bool>();


        public EventsCallback( ILog log )
        {
            Log = log;
        }

        /// <summary>
        /// Raised with true when the list goes from empty to one channel, and with false when a
        /// removal empties it.
        /// </summary>
        public event EventHandler<bool> HasAtLeastOneListenerChanged;

        public void Register()
        {
            Log.Info( "Registering new callback" );

            // Works only inside a duplex service operation; outside one, OperationContext.Current
            // is null.
            var callback = OperationContext.Current.GetCallbackChannel<T>();
            
            lock ( _collectionLock )
            {
                var communicationObject = (ICommunicationObject)callback;

                // Removing before adding keeps at most one OnClosed handler on this channel, even
                // if the same channel registers again.
                communicationObject.Closed -= OnClosed;
                communicationObject.Closed += OnClosed;

                // The handler is attached before this check. A close after the check still reaches
                // OnClosed, which waits on the lock. A close before the check is caught here.
                if ( communicationObject.State == CommunicationState.Closing ||
                     communicationObject.State == CommunicationState.Closed )
                {
                    Log.Info( "Registration canceled. Channel is closed" );

                    communicationObject.Closed -= OnClosed;

                    return;
                }

                _callbacks.Add( callback );

                // A count of 1 right after Add means the list has just gone from empty to
                // non-empty.
                if ( _callbacks.Count == 1 )
                {
                    _eventsQueue.Enqueue( FireHasAtLeastOneListenerChangedEvent, true );
                }
            }

            Log.Info( "Registered new callback" );
        }


        protected void SafeCall( Expression<Action<T>> callbackMethodExpression )
        {
            // Only a direct call such as c => c.M(x) is accepted; a lambda with any other body
            // throws.
            if ( ( callbackMethodExpression?.Body as MethodCallExpression ) is not { } methodCall )
            {
                throw new ArgumentException( "Method call expected", nameof( callbackMethodExpression ) );
            }

            // The argument text is built once for all channels. A null result means some argument
            // was not a plain captured variable.
            var args = ParseArgsForLog( methodCall.Arguments ) 
                       ?? throw new ArgumentException( "All arg expected to be expressions accessing fields (method args)", nameof( callbackMethodExpression ) );

            List<T> callbacks;

            lock ( _collectionLock )
            {
                // The loop runs over a copy, so channels can register or close during the calls
                // without the lock being held.
                callbacks = _callbacks.ToList();
            }

            foreach ( var callback in callbacks )
            {
                try
                {
                    Log.Info( $"Calling {methodCall.Method.Name}({args})" );

                    // Exceptions other than the two kinds caught below escape SafeCall, and
                    // channels later in the copy are then not called.
                    callbackMethodExpression.Compile()( callback );

                    Log.Info( $"Completed {methodCall.Method.Name}()");
                }
                catch ( Exception ex ) when ( IsCommunicationException( ex ) )
                {
                    // CommunicationException (other than FaultException), TimeoutException and
                    // ObjectDisposedException are treated as a lost client and only logged as a
                    // warning.
                    Log.Warn( $"Communication exception while calling {methodCall.Method.Name}()", ex );
                }
                catch ( FaultException e )
                {
                    // FaultException derives from CommunicationException, so the filter above
                    // excludes it and it is logged here as an error raised by the client.
                    Log.Error( $"Exception from client while calling {methodCall.Method.Name}()", e );
                }
            }
        }

        private void FireHasAtLeastOneListenerChangedEvent( bool newValue )
        {
            try
            {
                // Runs from _eventsQueue. A subscriber that throws is logged, and the exception
                // goes no further.
                HasAtLeastOneListenerChanged?.Invoke( this, newValue );
            }
            catch ( Exception e )
            {
                Log.Error( "Exception in thread sending HasAtLeastOneListenerChanged events", e );
            }
        }

        private void OnClosed( object sender, EventArgs e )
        {
            // The handler is detached first, so this instance reacts to the channel's close only
            // once.
            if ( sender is ICommunicationObject communicationObject )
            {
                communicationObject.Closed -= OnClosed;
            }

            lock ( _collectionLock )
            {
                Log.Info( "Removing callback" );
                // When Remove returns false because the channel was not listed, no notification is
                // sent. False is sent only when a listed channel was the last one.
                if ( _callbacks.Remove( (T)sender ) && _callbacks.Count == 0 )
                {
                    _eventsQueue.Enqueue( FireHasAtLeastOneListenerChangedEvent, false );
                }
            }
        }
        
        private static StringBuilder ParseArgsForLog( IReadOnlyCollection<Expression> args )
        {
            var logBuilder = new StringBuilder();

            foreach ( var arg in args )
            {
                // Captured variables appear as a field read on a constant closure object. Anything
                // else, such as c.M(x.Y) or c.M(1), makes this return null.
                if ( arg is not MemberExpression { Expression: ConstantExpression constantExpression, Member: FieldInfo accessField } )
                {
                    return null;
                }

                if ( accessField.FieldType == typeof( string ) )
                {
                    // String arguments are logged as the field name plus the value's hash code, or
                    // "-" when null, so their text never reaches the log.
                    logBuilder.Append( $"{accessField.Name}: {accessField.GetValue( constantExpression.Value )?.GetHashCode().ToString() ?? "-"}" );
                }
                else
                {
                    // Other arguments are logged as type name and value, for example
                    // "VpnConnection: " followed by the value's ToString text.
                    logBuilder.Append( ((MemberExpression)arg).Type.Name );
                    logBuilder.Append( ": " );
                    logBuilder.Append( accessField.GetValue( constantExpression.Value ) );
                }

                logBuilder.Append( "; " );
            }

            if ( logBuilder.Length > 0 )
            {
                // Trims the trailing "; ", so "VpnConnection: X; lastInitiatorWindowsUsername:
                // 123; " ends at "123".
                logBuilder.Length -= 2;
            }

            return logBuilder;
        }

        private static bool IsCommunicationException( Exception ex ) =>
            ex is CommunicationException and not FaultException ||
            ex is TimeoutException or ObjectDisposedException;
    }
}
