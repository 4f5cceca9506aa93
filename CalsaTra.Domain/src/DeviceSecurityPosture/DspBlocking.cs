/*
 * Tracks whether the device is blocked from three sources: the cached instruction in the user
 * repository, a preliminary API evaluation, and full evaluation events. The current instruction is
 * stored with a flag marking a preliminary origin. A preliminary value is applied only when
 * nothing is held yet, and a later evaluation still treats it as a first-time value.
 * LoadFromRepository exposes a pending task that the evaluation handler awaits, so an evaluation
 * arriving during the load is applied after the cached value. Accepted values are written back to
 * the repository, and logout clears the in-memory state.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using DalnoTro.Utils;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.AppContext;
using CalsaTra.Domain.DeviceId;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User;
using CalsaTra.Domain.User.Events;
// ReSharper disable UnusedMember.Global

namespace CalsaTra.Domain.DeviceSecurityPosture
{
    public class DspBlocking : IEssentialLoginInfo,
        IListen<UserLoggedOutEvent>, IListen<DspInstructionChangedAfterEvaluationEvent>
    {
        private readonly IUserSettingsAndCacheRepository _userRepository;
        private readonly IDspPreliminaryEvaluationApi _dspPreliminaryEvaluationApi;
        private readonly IEvents _events;
        private readonly IAppContext _appContext;
        private readonly IDeviceId _deviceId;
        /// <summary>
        /// Set only while LoadFromRepository runs. The evaluation handler awaits it so the cached
        /// value is in place before being compared and replaced.
        /// </summary>
        private Task _dbLoadingTask;
        /// <summary>
        /// Null until a value is loaded or received. fromPreliminary is true only for values set by
        /// LoadFromApi.
        /// </summary>
        private (DspInstruction instruction, bool fromPreliminary)? _currentInstruction;


        public DspBlocking(IUserSettingsAndCacheRepository userRepository, IDspPreliminaryEvaluationApi dspPreliminaryEvaluationApi,
            IEvents events, IAppContext appContext, IDeviceId deviceId)
        {
            _userRepository = userRepository;
            _dspPreliminaryEvaluationApi = dspPreliminaryEvaluationApi;
            _events = events;
            _appContext = appContext;
            _deviceId = deviceId;
        }

        public bool IsHighPriority => false;

        public Task Handle(UserLoggedOutEvent e)
        {
            // Clearing lets the next session's first value, from any source, be treated as new.
            return SyncTask.Run(() => _currentInstruction = null);
        }

        public async Task Handle(DspInstructionChangedAfterEvaluationEvent e)
        {
            if (_dbLoadingTask != null)
            {
                await _dbLoadingTask;
            }

            // Tagged as not preliminary, so it never equals a held preliminary value, and such a
            // value is always replaced.
            var newValue = (e.NewValue, fromPreliminary: false);
            // The comparison covers both tuple fields. For example, with (Allow, false) held, a
            // new Allow returns early, but with (Allow, true) held it goes on.
            if (!_appContext.IsUserLoggedOrLoggingIn || _currentInstruction == newValue)
            {
                return;
            }

            // A preliminary value still counts as first time, so the full evaluation always
            // publishes its blocked state once.
            var isFirstTime = !_currentInstruction.HasValue || _currentInstruction.Value.fromPreliminary;

            var isBlocked = IsBlocked(newValue.Item1);
            // False when nothing was held, so for the very first value only the isFirstTime
            // branches can fire.
            var isBlockedChanged =
                _currentInstruction.HasValue && IsBlocked(_currentInstruction.Value.instruction) != isBlocked;

            if (isBlockedChanged || isFirstTime)
            {
                _events.PublishAndForget(new DspIsBlockedChangedEvent(isBlocked));
            }

            // Expiring credentials and gateway lists makes them reload under the new state. For a
            // first value this happens only when DSP is enabled; the Allow sent when rules are
            // withdrawn carries false.
            if (isBlockedChanged || (isFirstTime && e.IsDspEnabled))
            {
                _events.PublishAndForget(new ExpireDataCmd<ServiceCredentials>());
                _events.PublishAndForget(new ExpireDataCmd<List<Gateway>>());
            }

            // Stored before the repository write, so another event arriving during the write
            // compares against this value.
            _currentInstruction = newValue;
            await OverwriteDb(e.NewValue);
        }

        public async Task LoadFromApi(CancellationToken cancelToken)
        {
            DspInstruction value;
            try
            {
                value = await _dspPreliminaryEvaluationApi.GetPreliminaryInstruction(_deviceId.Get(), cancelToken);
            }
            catch (Common.Domain.Exceptions.DomainException)
            {
                // Any domain failure of the preliminary call is treated as Block.
                value = DspInstruction.Block;
            }

            // The API result is dropped when a value is already held, or when no user is logged in
            // or logging in. The call itself has still run.
            if (_currentInstruction.HasValue || !_appContext.IsUserLoggedOrLoggingIn)
            {
                return;
            }

            _events.PublishAndForget(new DspIsPreliminaryBlockedEvent(IsBlocked(value)));
            _currentInstruction = (value, true);
            await OverwriteDb(value);
        }

        public async Task<bool> LoadFromRepository()
        {
            // Used only as a completion signal; Void carries no data.
            var tcs = new TaskCompletionSource<Void>();
            _dbLoadingTask = tcs.Task;
            try
            {
                var cache = await _userRepository.Get<DspInstructionDto>();
                // No cached entry means Block. The value is marked not preliminary, so a later
                // matching evaluation is ignored as unchanged.
                _currentInstruction = (cache.HasValue ? cache.Value.Instruction : DspInstruction.Block, false);
                _events.PublishAndForget(new DspIsBlockedChangedEvent(IsBlocked(_currentInstruction.Value.instruction)));
                // Returns true whenever it returns; a failing repository read throws instead.
                return true;
            }
            finally
            {
                // Releases any awaiting handler even if the read threw. The reference is cleared
                // only if no newer load has replaced it.
                tcs.TrySetResult(Void.Singleton);
                if (tcs.Task == _dbLoadingTask)
                {
                    _dbLoadingTask = null;
                }
            }
        }

        private static bool IsBlocked(DspInstruction newValue)
        {
            return newValue == DspInstruction.Block;
        }

        private async Task OverwriteDb(DspInstruction dspInstruction)
        {
            // Persisted so that LoadFromRepository can restore the instruction on a later start.
            await _userRepository.Overwrite(new DspInstructionDto { Instruction = dspInstruction }.ToOption());
        }

        public class DspInstructionDto
        {
            public DspInstruction Instruction { get; set; }
        }
    }
}
