/*
 * Keeps a notification listener running for the current client and tears it down on logout. A
 * token change with a new uid schedules StartListening after half a second. StartListening runs
 * under a lock shared by all instances and wraps TryToStartListening in an endless outer retry.
 * Each outer attempt stops the service, fetches tokens once and caches them, then starts listening
 * through a bounded inner retry. Logout cancels the shared token source, and the next start
 * replaces that source.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using System.Collections.Generic;
using System.Security.Authentication;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.User;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Timer;
using ITimer = CalsaTra.Domain.Timer.ITimer;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.ApiNotify
{
    public class ApiNotifications : IListen<TokensChangedEvent>, IListen<UserLoggedOutEvent>
    {
        /// <summary>
        /// Static, so the guard spans every instance, not just this one.
        /// </summary>
        private static readonly AsyncLock _lock   = new AsyncLock();
        private static readonly Random     _random = new Random();

        private readonly IApiNotificationsService _apiNotificationsService;
        private readonly INotificationsApi         _notificationsApi;
        private readonly ITimer                    _timer;
        private readonly ILog                      _log;
        private readonly Retry                     _notificationServiceConnectRetry;
        private readonly Retry                     _fullNotificationConnectRetry;

        /// <summary>
        /// Uid of the current tokens; null means logged out, which makes a scheduled start return
        /// without doing anything.
        /// </summary>
        private string?                   _clientId;
        /// <summary>
        /// Cancelled on logout and replaced by StartListening once found cancelled, so a new
        /// session starts with a live token.
        /// </summary>
        private CancellationTokenSource   _cancellationTokenSource;
        /// <summary>
        /// Kept across outer retry attempts, so tokens are fetched only while this is null; only
        /// logout resets it.
        /// </summary>
        private NotificationTokens?       _notificationTokens;

        /// <summary>
        /// Each retry waits a random delay from the options' interval for that retry; the delay is
        /// drawn when the attempt before it fails. The full retry goes on with the default delay
        /// once its intervals are used up, until logout cancels it.
        /// </summary>
        public ApiNotifications(IApiNotificationsService apiNotificationsService, INotificationsApi notificationsApi,
            ITimer timer, ILog log, Options options)
        {
            _apiNotificationsService = apiNotificationsService;
            _notificationsApi        = notificationsApi;
            _timer                   = timer;
            _log                     = log;
            _cancellationTokenSource = new CancellationTokenSource();

            // Cancellation is excluded from retrying here and in the outer retry, letting logout's
            // cancel reach the catch in StartListening.
            _notificationServiceConnectRetry = new Retry()
                .SetNumOfRetries(options.NotificationServiceConnectRetryIntervals.Count + 1)
                .RetryOn(ex => ex is not OperationCanceledException)
                .WithLog((msg, ex) => log.Warn(msg, ex));
            // The reported attempt becomes a zero-based interval index; past the list, GetDelay
            // returns the default TimeSpan, which means no wait for this inner retry.
            _notificationServiceConnectRetry.OnError((_, attempt) => _notificationServiceConnectRetry.SetSleepInBetween(
                GetDelay(attempt - 1, options.NotificationServiceConnectRetryIntervals)));

            // With int.MaxValue retries the outer loop ends only on success or cancellation.
            _fullNotificationConnectRetry = new Retry()
                .SetNumOfRetries(int.MaxValue)
                .RetryOn(ex => ex is not OperationCanceledException)
                .WithLog((msg, ex) => log.Warn(msg, ex));
            _fullNotificationConnectRetry.OnError((_, attempt) => _fullNotificationConnectRetry.SetSleepInBetween(
                GetDelay(attempt - 1, options.FullNotificationConnectRetryIntervals, options.DefaultFullRetryDelay)));
        }

        public Task Handle(TokensChangedEvent e)
            => SyncTask.Run(() =>
            {
                // The same uid needs no restart, so repeated token refreshes for one client don't
                // reconnect.
                if (_clientId == e.NewValue.Uid)
                    return;

                _clientId = e.NewValue.Uid;
                // Runs StartListening from the timer rather than inline, so this handler returns
                // at once.
                _timer.ScheduleOnce(TimeSpan.FromMilliseconds(500), StartListening);
            });

        /// <summary>
        /// The uid is cleared first, so a start that has not reached its null check returns early;
        /// the cancel then ends a retry already running.
        /// </summary>
        public async Task Handle(UserLoggedOutEvent e)
        {
            _clientId      = null;
            _timer.Stop();
            _cancellationTokenSource.Cancel();
            // Cleared so the next login fetches fresh notification tokens.
            _notificationTokens = null;
            await _apiNotificationsService.Stop();
        }

        private static TimeSpan GetDelay(
            int attempt,
            IReadOnlyList<(int min, int max)> delayIntervals,
            TimeSpan defaultDelay = default
        )
        {
            // Example: intervals [(2,5)]; index 0 gives 2, 3 or 4 seconds, since Random.Next
            // excludes max, and index 1 returns defaultDelay.
            if (attempt >= delayIntervals.Count)
                return defaultDelay;

            var (min, max) = delayIntervals[attempt];
            return TimeSpan.FromSeconds(_random.Next(min, max));
        }

        private async Task StartListening()
        {
            await _lock.DoIfNotLocked(async () =>
            {
                try
                {
                    // Logout may have cleared the uid during the 500 ms wait.
                    if (_clientId is null)
                        return;

                    // A source already cancelled by logout would fail the new run at once, so it
                    // is swapped for a fresh one.
                    if (_cancellationTokenSource.IsCancellationRequested)
                    {
                        _cancellationTokenSource.Dispose();
                        _cancellationTokenSource = new CancellationTokenSource();
                    }

                    await _fullNotificationConnectRetry.ThrowIfAllFail(
                        (_, ct) => TryToStartListening(ct),
                        _cancellationTokenSource.Token
                    );
                }
                catch (OperationCanceledException) when (_cancellationTokenSource.IsCancellationRequested)
                {
                    // Reached only when the shared source is cancelled; the service is stopped and
                    // the source replaced so the next login can start.
                    await _apiNotificationsService.Stop();
                    _cancellationTokenSource.Dispose();
                    _cancellationTokenSource = new CancellationTokenSource();
                }
            });
        }

        private async Task TryToStartListening(CancellationToken cancellationToken)
        {
            await _apiNotificationsService.Stop();

            // Tokens are fetched only when none are cached, so a failure retried by the outer loop
            // reuses them.
            _notificationTokens ??= await _notificationsApi.GetNotificationTokens(_clientId!, cancellationToken);       
            cancellationToken.ThrowIfCancellationRequested();

            await _notificationServiceConnectRetry.ThrowIfAllFail(
                (_, ct) => _apiNotificationsService.StartListening(_notificationTokens, _clientId!, ct),
                cancellationToken
            );
        }

        /// <summary>
        /// Intervals are (min, max) ranges in seconds, with max exclusive; entry i is used when a
        /// retry reports failed attempt i + 1.
        /// </summary>
        public class Options
        {
            public IReadOnlyList<(int min, int max)> NotificationServiceConnectRetryIntervals { get; }
            public IReadOnlyList<(int min, int max)> FullNotificationConnectRetryIntervals    { get; }
            public TimeSpan DefaultFullRetryDelay { get; }
            
            public Options(
                (int min, int max)[] notificationServiceConnectRetryIntervals,
                (int min, int max)[] fullNotificationConnectRetryIntervals,
                TimeSpan defaultFullRetryDelay
            )
            {
                NotificationServiceConnectRetryIntervals = notificationServiceConnectRetryIntervals;
                FullNotificationConnectRetryIntervals    = fullNotificationConnectRetryIntervals;
                DefaultFullRetryDelay                    = defaultFullRetryDelay;
            }
        }
    }
}
