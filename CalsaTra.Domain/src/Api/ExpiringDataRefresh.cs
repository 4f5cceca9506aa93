/*
 * Keeps a cached, expiring copy of API data current and publishes an event when it changes. A load
 * (LoadFromRepository or LoadFromApi) or ScheduleRefreshAfterRepository sets _canRefresh, and only
 * then can the single timer be scheduled. Each timer-driven Refresh calls LoadFromApi, which
 * stores the result, publishes on change and schedules the next Refresh from ExpiresIn.
 * StopRefreshing clears the state and stops the timer, and scheduling stays a no-op until a load
 * runs again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Timer;
using ITimer = CalsaTra.Domain.Timer.ITimer;

namespace CalsaTra.Domain.Api
{
    public abstract class ExpiringDataRefresh<T> : IListen<ExpireDataCmd<T>> where T : new()
    {
        protected readonly IEvents Events;
        protected readonly ILog Log;
        private readonly ITimer _timer;
        private readonly IDateTime _dateTime;
        /// <summary>
        /// Gates every Schedule method and Refresh, so an ExpireDataCmd that arrives before any
        /// load does nothing.
        /// </summary>
        private bool _canRefresh;
        private T _lastData;
        /// <summary>
        /// Records whether _lastData came from the API (true) or the repository (false); only
        /// HasSourceChanged reads it.
        /// </summary>
        private bool _lastDataFetchedOnline;

        protected ExpiringDataRefresh(IEvents events, ITimer timer, ILog log, IDateTime dateTime)
        {
            Events = events;
            _timer = timer;
            Log = log;
            _dateTime = dateTime;
        }

        protected abstract Task<Expiring<T>> Get(CancellationToken cancellationToken);
        protected abstract bool HasChanged(T lastKnown, T newData);
        protected abstract object CreateDataChangedEvent(T data, bool isFetchedOnline);
        protected abstract Task<Option<Expiring<T>>> GetFromRepository();
        protected abstract void OverwriteInRepository(Option<Expiring<T>> newValue);

        private readonly TimeSpan _minTimerValue = TimeSpan.FromMilliseconds(10);
        /// <summary>
        /// Delays computed from a stored expiry are raised to 300 ms at least; above two hours the
        /// big-delay schedule is used instead.
        /// </summary>
        private readonly TimeSpan _minTimerValueAfterDb = TimeSpan.FromMilliseconds(300);
        private readonly TimeSpan _maxTimerValueAfterDb = TimeSpan.FromHours(2);

        public Task Handle(ExpireDataCmd<T> e)
        {
            return SyncTask.Run(() =>
            {
                ScheduleRefresh(_minTimerValue, "got expire data event");
            });
        }

        /// <summary>
        /// A Refresh that is already due returns early because _canRefresh is now false.
        /// </summary>
        protected void StopRefreshing()
        {
            _lastData = default;
            _lastDataFetchedOnline = default;
            _canRefresh = false;

            _timer.Stop();
        }

        /// <summary>
        /// Returns false, scheduling and publishing nothing, when no entry is stored. Otherwise it
        /// schedules from LocalExpiresAt (or in 300 ms when forced) and publishes the stored data
        /// as offline without calling HasChanged.
        /// </summary>
        protected async Task<bool> LoadFromRepository(bool forceRefresh = false)
        {
            _canRefresh = true;

            var cached = await GetFromRepository();
            if (!cached.HasValue)
            {
                return false;
            }

            ScheduleRefreshAfterRepository(cached.Value.LocalExpiresAt, forceRefresh);

            _lastData = cached.Value.Data;
            _lastDataFetchedOnline = false;
            Events.PublishAndForget(CreateDataChangedEvent(cached.Value.Data, false));

            return true;
        }

        /// <summary>
        /// Exceptions from Get reach the caller. The result is stored before the change test, so
        /// the repository holds the newest value even when no event is published.
        /// </summary>
        protected async Task LoadFromApi(CancellationToken cancellationToken)
        {
            _canRefresh = true;

            var apiResult = await Get(cancellationToken);
            OverwriteInRepository(apiResult.ToOption());

            // For example, with TreatSourceChangeAsDataChange on, data last loaded from the
            // repository still publishes when identical API data arrives, because the source flips
            // to online.
            if (HasSourceChanged(isFetchedOnline: true) || HasChanged(_lastData, apiResult.Data))
            {
                _lastData = apiResult.Data;
                _lastDataFetchedOnline = true;
                Events.PublishAndForget(CreateDataChangedEvent(apiResult.Data, isFetchedOnline: true));
            }
            else
            {
                Log.Info($"Got same data for {typeof(T)} skipping DataChangedEvent publishing.");
            }

            // An ExpiresIn of 5 minutes schedules in 5 minutes; 5 ms or exactly 10 ms both use the
            // 10 ms floor; null uses the big delay.
            if (!apiResult.ExpiresIn.HasValue)
            {
                ScheduleDefaultRefresh("ExpiresIn wasn't parsed from API response");
            }
            else if (apiResult.ExpiresIn.Value > _minTimerValue)
            {
                ScheduleRefresh(apiResult.ExpiresIn.Value, "ExpiresIn from API had this value");
            }
            else
            {
                ScheduleRefresh(_minTimerValue, $"ExpiresIn from API had value of {apiResult.ExpiresIn.Value}");
            }
        }

        protected virtual bool TreatSourceChangeAsDataChange => false;

        private bool HasSourceChanged(bool isFetchedOnline)
        {
            return TreatSourceChangeAsDataChange && _lastDataFetchedOnline != isFetchedOnline;
        }

        protected void ScheduleDefaultRefresh(string logReason)
        {
            if (!_canRefresh)
            {
                return;
            }

            Log.Info(@$"Scheduling refresh with big delay ({logReason})");
            _timer.ScheduleWithBigDelay(Refresh);
        }

        protected void ScheduleRefresh(TimeSpan delay, string logReason)
        {
            if (!_canRefresh)
            {
                return;
            }

            Log.Info($"Scheduling refresh in {delay} ({logReason})");
            _timer.ScheduleOnce(delay, Refresh);
        }

        /// <summary>
        /// It enables refreshing itself, so it works without a prior load, as AppVersioning.Start
        /// uses it.
        /// </summary>
        protected void ScheduleRefreshAfterRepository(DateTime? localExpiresAt, bool forceRefresh)
        {
            _canRefresh = true;

            if (forceRefresh || !localExpiresAt.HasValue)
            {
                ScheduleRefresh(_minTimerValueAfterDb, forceRefresh ? "force refresh" : "repository localExpiresAt empty");
            }
            else
            {
                // An expiry at now+100 ms gives 300 ms, now+1 h gives 1 h and now+3 h gives the
                // big delay. A past expiry gives a negative span, which is raised to 300 ms.
                var calculatedDelay = localExpiresAt.Value - _dateTime.Now;
                if (calculatedDelay < _minTimerValueAfterDb)
                {
                    calculatedDelay = _minTimerValueAfterDb;
                }

                if (calculatedDelay > _maxTimerValueAfterDb)
                {
                    ScheduleDefaultRefresh(
                        $"calculated expiresIn ({localExpiresAt.Value} - now) was too big (> {_maxTimerValueAfterDb})");
                }
                else
                {
                    ScheduleRefresh(calculatedDelay,
                        $"calculated expiresIn ({localExpiresAt.Value} - now), (using min value of {_minTimerValueAfterDb})");
                }
            }
        }

        /// <summary>
        /// This is the timer callback. Cancellation retries in 3 seconds and DomainException falls
        /// back to the big delay; any other exception leaves without scheduling anything here.
        /// </summary>
        private async Task Refresh()
        {
            if (!_canRefresh)
            {
                return;
            }

            try
            {
                await LoadFromApi(CancellationToken.None);
            }
            catch (OperationCanceledException)
            {
                ScheduleRefresh(TimeSpan.FromSeconds(3),
                    "got OperationCanceledException while calling API");
            }
            catch (DomainException e)
            {
                ScheduleDefaultRefresh($"got {e.GetType().Name} ({e.Message}) while calling API");
            }
        }
    }
}
