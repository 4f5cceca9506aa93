// Stand-in for the maker's DalnoTro.Utils library: only the members this repository calls.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DalnoTro.Utils
{
    /// <summary>
    /// Fluent retry policy. <see cref="SetNumOfRetries"/> is the maximum number of attempts; exceptions
    /// that <see cref="RetryOn"/> rejects are not retried and propagate at once.
    /// </summary>
    public class Retry
    {
        private int _numOfAttempts = 3;
        private TimeSpan _sleepInBetween = TimeSpan.Zero;
        private Func<Exception, bool> _retryOn = _ => true;
        private Action<string, Exception> _log;
        private Action<Exception, int> _onError;
        private Action _onFinalError;

        public Retry SetNumOfRetries(int numOfAttempts)
        {
            _numOfAttempts = Math.Max(1, numOfAttempts);
            return this;
        }

        public Retry SetSleepInBetween(TimeSpan sleepInBetween)
        {
            _sleepInBetween = sleepInBetween;
            return this;
        }

        public Retry RetryOn(Func<Exception, bool> retryOn)
        {
            _retryOn = retryOn;
            return this;
        }

        public Retry WithLog(Action<string, Exception> log)
        {
            _log = log;
            return this;
        }

        public Retry OnError(Action<Exception, int> onError)
        {
            _onError = onError;
            return this;
        }

        public Retry OnFinalError(Action onFinalError)
        {
            _onFinalError = onFinalError;
            return this;
        }

        public void ThrowIfAllFail(Action action) => Execute(() => { action(); return Void.Singleton; });

        public Task<T> ThrowIfAllFail<T>(Func<Task<T>> func) => ExecuteAsync((_, _) => func(), CancellationToken.None);

        public Task ThrowIfAllFail(Func<int, CancellationToken, Task> func, CancellationToken cancellationToken) =>
            ExecuteAsync(async (attempt, token) => { await func(attempt, token).ConfigureAwait(false); return Void.Singleton; }, cancellationToken);

        public void IgnoreIfAllFail(Action action) => FallbackIfAllFail(() => { action(); return Void.Singleton; }, Void.Singleton);

        public Task IgnoreIfAllFail(Func<Task> func) =>
            FallbackIfAllFail(async () => { await func().ConfigureAwait(false); return Void.Singleton; }, Void.Singleton);

        public T FallbackIfAllFail<T>(Func<T> func, T fallback)
        {
            try
            {
                return Execute(func);
            }
            catch (Exception ex) when (_retryOn(ex))
            {
                return fallback;
            }
        }

        public async Task<T> FallbackIfAllFail<T>(Func<Task<T>> func, T fallback)
        {
            try
            {
                return await ExecuteAsync((_, _) => func(), CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex) when (_retryOn(ex))
            {
                return fallback;
            }
        }

        private T Execute<T>(Func<T> func)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    return func();
                }
                catch (Exception ex) when (_retryOn(ex))
                {
                    if (!ShouldRetry(ex, attempt))
                        throw;
                }

                Thread.Sleep(_sleepInBetween);
            }
        }

        private async Task<T> ExecuteAsync<T>(Func<int, CancellationToken, Task<T>> func, CancellationToken cancellationToken)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    return await func(attempt, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex) when (_retryOn(ex))
                {
                    if (!ShouldRetry(ex, attempt))
                        throw;
                }

                await Task.Delay(_sleepInBetween, cancellationToken).ConfigureAwait(false);
            }
        }

        private bool ShouldRetry(Exception ex, int attempt)
        {
            _log?.Invoke($"Attempt {attempt} of {_numOfAttempts} failed: {ex.Message}", ex);
            if (attempt >= _numOfAttempts)
            {
                _onFinalError?.Invoke();
                return false;
            }

            _onError?.Invoke(ex, attempt);
            return true;
        }
    }
}
