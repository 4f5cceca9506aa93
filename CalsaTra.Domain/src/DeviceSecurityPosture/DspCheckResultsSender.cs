/*
 * Runs the posture rule checks on a timer and reports the results to the evaluation API. When the
 * returned instruction changes, it is published as DspInstructionChangedAfterEvaluationEvent. A
 * rules-changed event carrying rules schedules a first run almost at once, and each run schedules
 * the next after the check interval for as long as rules are held. A result is sent only when it
 * differs from the last one sent, when the force-send interval has passed, or when a caller forces
 * it. Concurrent sends share one in-flight request. Withdrawn rules or logout cancel the session
 * token and reset all state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models.DeviceSecurityPosture;
using CalsaTra.Domain.AppContext;
using CalsaTra.Domain.DeviceId;
using CalsaTra.Domain.DeviceSecurityPosture.Checkers;
using CalsaTra.Domain.DeviceSecurityPosture.CheckResults;
using CalsaTra.Domain.Exceptions;
using CalsaTra.Domain.Timer;
using ITimer = CalsaTra.Domain.Timer.ITimer;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.DeviceSecurityPosture
{
    public class DspCheckResultsSender : IDspCheckResultsSender, IListen<DspRulesChangedEvent>,
        IListen<UserLoggedOutEvent>
    {
        private readonly IEnumerable<IDspRuleChecker> _checkers;
        private readonly ITimer _timer;
        private readonly ILog _log;
        private readonly IDspEvaluationApi _dspEvaluationApi;
        private readonly string _calsaTraVersionString;
        private readonly TimeSpan _forceSendInterval;
        private readonly TimeSpan _checkInterval;
        /// <summary>
        /// Delay before the first check after rules arrive.
        /// </summary>
        private readonly TimeSpan _minTimerValue = TimeSpan.FromMilliseconds(10);
        private readonly IDateTime _dateTime;
        private readonly IEvents _events;
        private readonly IAppContext _appContext;
        private readonly IDeviceId _deviceId;
        /// <summary>
        /// None means no checks run: SendInfo returns at once and does not reschedule.
        /// </summary>
        private Option<IEnumerable<DspRule>> _dspRules;
        private DspCheckResult _lastSentResult;
        /// <summary>
        /// Starts at DateTime.MinValue, so the elapsed time is huge and the first run always sends.
        /// </summary>
        private DateTime _lastSentTime;
        /// <summary>
        /// Replaced on each stop, so tokens handed to earlier runs stay cancelled while new runs
        /// get a fresh one.
        /// </summary>
        private CancellationTokenSource _sessionCts = new CancellationTokenSource();
        /// <summary>
        /// Last instruction returned by the API. Null means the next decision is published whatever
        /// it is.
        /// </summary>
        private DspInstruction? _currentInstruction;

        /// <summary>
        /// In-flight API call shared by concurrent callers; null when none is running.
        /// </summary>
        private Task _sendToApiTask;

        public DspCheckResultsSender(IEnumerable<IDspRuleChecker> checkers, ITimer timer, IDateTime dateTimeProvider,
            IDspEvaluationApi dspEvaluationApi, ILog log, IEvents events, IAppContext appContext, IDeviceId deviceId,
            System.Version calsaTraVersion, Options options)
        {
            _checkers = checkers;
            _timer = timer;
            _dateTime = dateTimeProvider;
            _dspEvaluationApi = dspEvaluationApi;
            _calsaTraVersionString =
                $"{calsaTraVersion?.Major ?? 0}.{calsaTraVersion?.Minor ?? 0}.{calsaTraVersion?.Build ?? 0}";
            _log = log;
            _forceSendInterval = options.ForceSendInterval;
            _checkInterval = options.CheckInterval;
            _events = events;
            _appContext = appContext;
            _deviceId = deviceId;
        }

        public async Task ForceSend(CancellationToken cancellationToken)
        {
            // Linking lets either the caller or a logout or rules withdrawal cancel the forced
            // send.
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _sessionCts.Token))
            {
                // Unlike timer runs, API and cancellation errors reach the caller here.
                await SendInfo(true, linkedCts.Token);
            }
        }

        public Task Handle(DspRulesChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                // Rules arriving while no user is logged in or logging in are ignored.
                if (!_appContext.IsUserLoggedOrLoggingIn)
                {
                    return;
                }

                _dspRules = e.Rules;
                if (!_dspRules.HasValue)
                {
                    // With rules withdrawn, the device is reported as allowed and DSP is marked
                    // disabled.
                    _events.PublishAndForget(new DspInstructionChangedAfterEvaluationEvent(DspInstruction.Allow, false));
                    StopSendingResults();
                    return;
                }

                // A near-immediate run checks against the new rules.
                _timer.ScheduleOnce(_minTimerValue, OnTimer);
            });
        }

        public Task Handle(UserLoggedOutEvent e)
        {
            return SyncTask.Run(() => StopSendingResults());
        }

        private async Task OnTimer()
        {
            try
            {
                await SendInfo(false, _sessionCts.Token);
            }
            catch (Exception ex) when (ex is DomainException || ex is OperationCanceledException)
            {
                // Domain and cancellation errors are only logged. The next run is still scheduled
                // by the finally block in SendInfo.
                _log.Warn($"Got {ex.GetType().Name} while calling API", ex);
            }
        }

        private async Task SendInfo(bool forceSend, CancellationToken cancellationToken = default)
        {
            if (!_dspRules.HasValue)
            {
                return;
            }

            try
            {
                // Checks for all rules run concurrently. A rule whose check fails or has no
                // checker yields null.
                var resultTasks = _dspRules.Value.Select(r => { return TryCheckRule(r); } );
                var results = await Task.WhenAll(resultTasks);
                // Cancellation is checked only after all checks finish, because the checks
                // themselves get no token.
                cancellationToken.ThrowIfCancellationRequested();

                var realResults = results.Where(res => res!=null).ToArray();

                var resultToBeSent = new DspCheckResult(_deviceId.Get(), _calsaTraVersionString, realResults);

                // Rules may have been withdrawn while the checks ran. In that case nothing is sent
                // and no new run is scheduled.
                if (!_dspRules.HasValue)
                {
                    return;
                }

                // For example, an unchanged result 10 minutes after the last send is resent only
                // when the force interval is 10 minutes or less.
                if (!resultToBeSent.Equals(_lastSentResult) || IsTimeToForceSend() || forceSend)
                {
                    await RunOrGetExistingSendToApiTask(resultToBeSent, cancellationToken);
                }
            }
            finally
            {
                if (_dspRules.HasValue)
                {
                    // Rescheduling in finally keeps the loop running after errors. It stops only
                    // when the rules are gone.
                    _timer.ScheduleOnce(_checkInterval, OnTimer);
                }
            }
        }

        public async Task RunOrGetExistingSendToApiTask(DspCheckResult result, CancellationToken cancellationToken)
        {
            Task localTask = null;
            try
            {
                // Only the caller that starts the call stores it in localTask, and other callers
                // await the same task. For example, a ForceSend during a timer send waits for that
                // send instead of posting its own result.
                _sendToApiTask ??= localTask = SendToApi(result, cancellationToken);
                await _sendToApiTask;
            }
            finally
            {
                // Only the starter clears the shared task, and only if it is still the stored one.
                if (localTask == _sendToApiTask)
                {
                    _sendToApiTask = null;
                }
            }
        }

        private async Task SendToApi(DspCheckResult result, CancellationToken cancellationToken)
        {
            var decision = await _dspEvaluationApi.EvaluateDevice(result, cancellationToken);
            // A cancelled session drops the decision, so no state is updated after a logout.
            cancellationToken.ThrowIfCancellationRequested();

            // Time and result are recorded only after a successful call, so a failed send is
            // retried on the next run.
            _lastSentTime = _dateTime.Now;
            _lastSentResult = result;
            HandleDspCheckResult(decision);

        }

        private void HandleDspCheckResult(DspInstruction newInstruction)
        {
            // Publishes only on change. For example, Allow followed by Allow publishes once.
            if (_currentInstruction != newInstruction)
            {
                _events.PublishAndForget(new DspInstructionChangedAfterEvaluationEvent(newInstruction, true));
            }

            _currentInstruction = newInstruction;
        }

        private bool IsTimeToForceSend()
        {
            return _dateTime.Now - _lastSentTime >= _forceSendInterval;
        }

        private async Task<DspRuleResult> TryCheckRule(DspRule rule)
        {
            // If more than one checker claims the rule, SingleOrDefault throws outside the try,
            // and that ends the whole run.
            var checker = _checkers.SingleOrDefault(c => c.IsForRule(rule));
            try
            {
                if (checker != null)
                {
                    return await checker.GetResult(rule);
                }
                else
                {
                    _log.Warn($"Could not find checker for rule {rule.Identifier}.");
                }
            }
            catch (DspRuleCheckException)
            {
            }

            // Null marks a rule that is left out of the sent result.
            return null;
        }

        private void StopSendingResults()
        {
            // Cancels the tokens held by running checks and sends, then swaps in a fresh source.
            _sessionCts.Cancel();
            _sessionCts = new CancellationTokenSource();
            _dspRules = Option<IEnumerable<DspRule>>.None;
            _lastSentResult = null;
            _lastSentTime = DateTime.MinValue;
            _currentInstruction = null;
            // Dropping the reference lets the next session start its own send instead of awaiting
            // the cancelled one.
            _sendToApiTask = null;
            _timer.Stop();
        }

        /// <summary>
        /// Both intervals come from the caller, and no range check is made on them.
        /// </summary>
        public class Options
        {
            public Options(TimeSpan forceSendInterval, TimeSpan checkInterval)
            {
                ForceSendInterval = forceSendInterval;
                CheckInterval = checkInterval;
            }

            public TimeSpan ForceSendInterval { get; }
            public TimeSpan CheckInterval { get; }
        }
    }
}
