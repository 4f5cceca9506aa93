/*
 * Sends commands and queries to the service through a pipe query interface and turns pipe failures
 * into domain exceptions, cancellations or OperationFailedException. Command and Query both go
 * through Send, which logs and calls InvokeWithRetry. InvokeWithRetry repeats a call once when the
 * handler lookup fails while the pipe is still up. For a PipeServerException, the text before the
 * first colon of the message names the remote exception, and it is mapped to a local one. Command
 * swallows and logs most failures, while Query lets every translated exception reach the caller.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain2.Exceptions;
using CalsaTra.Domain2.LoginFlow.Exceptions;
using CalsaTra.Domain2.Service;
using CalsaTra.Domain2.User.Exceptions;
using CalsaTra.ServiceContracts.Messaging;
using BrareVan.Communication.Pipes;
using BrareVan.Communication.Pipes.PubSub;
using RemoteErrorException = CalsaTra.Domain2.Exceptions.RemoteErrorException;
using Void = DalnoTro.Utils.Void;

namespace CalsaTra.Infra.ServiceCommunication
{
    public class NcpMessagingClient : IMessagingClient
    {
        private readonly IEvents _events;
        private readonly ILog _log;
        private readonly IQuery _query;
        private readonly QueryOptions _queryOptions;
        private readonly IPublicPipe _servicePublicPipe;
        /// <summary>
        /// int.MaxValue milliseconds is about 24.8 days, which in practice removes the deadline for
        /// commands that wait on the user.
        /// </summary>
        private static readonly QueryOptions UserPacedCommandOptions = new(TimeSpan.FromMilliseconds(int.MaxValue));

        public NcpMessagingClient(IPublicPipe publicPipe, IQuery query, QueryOptions queryOptions, IEvents events, ILog log)
        {
            _servicePublicPipe = publicPipe;
            _events = events;
            _log = log;
            _query = query;
            _queryOptions = queryOptions;
            _log.Info("Ready to send commands/queries to server.");
        }

        public async Task Command<T>(T message, CancellationToken ct = default) where T : IAppCommand
        {
            try
            {
                // Only commands pass onUnknownError, so an unexpected failure also publishes
                // ServiceFailureEvent(true).
                await Send<T, Void>(msg => _query.Query<T, Void>(msg, GetOptionsFor(message), ct), message, ct, isServiceAvailable => _events.PublishAndForget(new ServiceFailureEvent(isServiceAvailable)));
            }
            catch (Exception e) when ((e is not DomainException and not OperationCanceledException) || e is OperationFailedException)
            {
                // Reached for any failure that is not a DomainException or cancellation, and for
                // every OperationFailedException whatever its base type. Translated domain
                // exceptions and cancellations still reach the caller.
                _log.Warn($"Dropping command {message} after a failed send.", e);
            }
        }

        // Commands that wait for user interaction get a lifted deadline.
        // Every other command keeps the default deadline.
        private QueryOptions GetOptionsFor<T>(T message) where T : IAppCommand
        {
            return message is IWaitsForUserInteraction ? UserPacedCommandOptions : _queryOptions;
        }

        public Task<R> Query<T, R>(T message, CancellationToken ct = default) where T : IAppQueryRequest<R>
        {
            // Queries always use the default options and pass no onUnknownError. A
            // ServiceFailureEvent is published for them only when Send finds the pipe unavailable.
            return Send(msg => _query.Query<T, R>(msg, _queryOptions, ct), message, ct);
        }

        /// <summary>
        /// Turns pipe-level exceptions into domain exceptions, cancellations or
        /// OperationFailedException. onUnknownError receives true when the service pipe still looks
        /// reachable.
        /// </summary>
        private async Task<R> Send<T, R>(Func<T, Task<R>> func, T message, CancellationToken ct, Action<bool>? onUnknownError = null) where T : IAppMessage
        {
            try
            {
                _log.Info($"Publishing {message} message to service.");
                var res = await InvokeWithRetry(func, message);
                _log.Info($"Message {message} published to service.");
                return res;
                
            }
            catch (PipeServerException ex)
            {
                _log.Info($"Got PipeServerException: {ex.Message}.", ex);
                // The remote error becomes a local domain exception that keeps the full pipe
                // message and the original exception as its inner exception.
                throw TranslateToDomainException(ex);
            }
            catch (PipeInvalidOperationException ex)
            {
                // Separates a service that is down, which is reported as
                // ServiceFailureEvent(false) and logged as a warning, from a reachable service
                // that still failed, which is logged as an error.
                if (!_servicePublicPipe.IsAvailable())
                {
                    _log.Warn(Msg(), ex);
                    _events.PublishAndForget(new ServiceFailureEvent(false));
                }
                else
                {
                    _log.Error(Msg(), ex);
                    onUnknownError?.Invoke(true);
                }
                
                throw new OperationFailedException(Msg(), ex);
            }
            catch (PipeOperationException) when (ct.IsCancellationRequested)
            {
                // These pipe errors count as cancellation only when the caller's token was
                // cancelled. Otherwise their filter is false, and the general catch below wraps
                // them in OperationFailedException.
                throw new OperationCanceledException("A task was canceled.", ct);
            }
            catch (PipeTimeoutException) when (ct.IsCancellationRequested)
            {
                throw new OperationCanceledException("A task was canceled.", ct);
            }
            catch (Exception ex)
            {
                _log.Error(Msg(), ex);
                onUnknownError?.Invoke(true);
                
                throw new OperationFailedException(Msg(), ex);
            }

            // A local function, so every log line and exception names the message type T.
            String Msg() => $"Failed to publishing message {typeof(T)}.";
        }

        // A handler lookup failure is retried once while the service pipe is still up.
        private async Task<R> InvokeWithRetry<T, R>(Func<T, Task<R>> func, T message) where T : IAppMessage
        {
            try
            {
                return await func(message);
            }
            catch (PipeInvalidOperationException ex) when (IsHandlerLookupFailure(ex) && _servicePublicPipe.IsAvailable())
            {
                _log.Warn($"Server info lookup failed for {typeof(T)} while the service pipe is up. Retrying once.", ex);
                // Exceptions from this second attempt are not filtered again here and go to Send's
                // handlers, so a repeated lookup failure ends there.
                return await func(message);
            }
        }

        /// <summary>
        /// A case-insensitive substring match on the exception message.
        /// </summary>
        private static bool IsHandlerLookupFailure(PipeInvalidOperationException ex)
            => ex.Message.IndexOf("No handler for", StringComparison.OrdinalIgnoreCase) >= 0;

        private static DomainException TranslateToDomainException(PipeServerException ex)
        {
            // For example, the message "DeviceLimitReachedException: too many" has the prefix
            // DeviceLimitReachedException and maps to the local exception of that name. A message
            // with no colon gives an empty prefix and an UnknownCommunicationException.
            return GetInnerExceptionName(ex) switch
            {
                nameof(ServiceContracts.LoginFlow.Exceptions.InvalidMultiFactorTokenException) => new InvalidMultiFactorTokenException(ex.Message, ex),
                nameof(ServiceContracts.LoginFlow.Exceptions.DeviceLimitReachedException) => new DeviceLimitReachedException(ex.Message, ex),
                nameof(ServiceContracts.User.Exceptions.InvalidPhoneNumberException) => new InvalidPhoneNumberException(ex.Message, ex),
                nameof(ServiceContracts.User.Exceptions.InvalidVerificationCodeException) => new InvalidVerificationCodeException(ex.Message, ex),
                nameof(ServiceContracts.User.Exceptions.InvalidMultiFactorSetupTokenException) => new InvalidMultiFactorSetupTokenException(ex.Message, ex),
                nameof(ServiceContracts.Exceptions.RemoteErrorException) => new RemoteErrorException(ex.Message, ex, ParseCode<ServiceContracts.Exceptions.RemoteErrorException, int?>(ex, rex => rex.ErrorCode)),
                nameof(ServiceContracts.Exceptions.OtherDomainException) => new OtherDomainException(ex.Message, ex),
                _ => new UnknownCommunicationException()
            };
        }

        /// <summary>
        /// Reads only the second colon-separated segment of the message. If that segment contains
        /// the property name, the method skips the name's length plus one separator character from
        /// the segment's start and parses the rest. For example,
        /// "RemoteErrorException:ErrorCode=42" gives the segment "ErrorCode=42", then Substring(10)
        /// gives "42", and the result is 42. The result is null when the message has no colon, the
        /// name is absent or the text is not an integer.
        /// </summary>
        private static int? ParseCode<T, TProp>(PipeServerException ex, Expression<Func<T, TProp>> propertyExpression)
        {
            int? code = null;
            var splitByCommaAndColon = ex.Message.Split(':');
            if (splitByCommaAndColon.Length < 2)
            {
                return code;
            }

            string propertyName = GetPropertyName(propertyExpression);
            var codeString = string.Empty;
            if (splitByCommaAndColon[1].IndexOf(propertyName) != -1)
            {
                codeString = splitByCommaAndColon[1].Substring(propertyName.Length + 1).Trim();
            }

            if (int.TryParse(codeString, out var parsedCode))
            {
                code = parsedCode;
            }

            return code;
        }

        /// <summary>
        /// Accepts only a member access such as rex =&gt; rex.ErrorCode and returns "ErrorCode";
        /// any other lambda body throws ArgumentException.
        /// </summary>
        public static string GetPropertyName<T, TProp>(Expression<Func<T, TProp>> propertyExpression) => 
            propertyExpression.Body is MemberExpression memberExpression ? memberExpression.Member.Name : throw new ArgumentException("Invalid expression", nameof(propertyExpression));

        private static string GetInnerExceptionName(PipeServerException ex)
        {
            // An ordinal search for the first colon, so any later colons stay out of the name.
            var separatorIndex = ex.Message.IndexOf(":", StringComparison.Ordinal);
            return separatorIndex < 0 ? string.Empty : ex.Message.Substring(0, separatorIndex);
        }
    }
}
