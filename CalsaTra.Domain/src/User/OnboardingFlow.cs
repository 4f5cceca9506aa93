/*
 * Runs the consent steps of onboarding. Agree waits on task completion sources that the event
 * handlers fill in: the stored terms and privacy state, the user-info flag for showing terms, the
 * feature flags, and the user's answers to prompts. It publishes request events to show prompts
 * and reports whether the user agreed. A handler may run before or after Agree starts waiting, so
 * the getter and the handler each create the shared source if it is null, and whichever runs
 * second completes it or awaits it. Logout cancels the source armed by Agree, which cancels and
 * clears every pending wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.FeatureFlags;
using CalsaTra.Domain.FeatureFlags;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.User.Models;
using static DalnoTro.Utils.SyncTask;

namespace CalsaTra.Domain.User
{
    public class OnboardingFlow : IOnboardingFlow, 
                                  IListen<UserRepositoryReadyEvent>, 
                                  IListen<UserInfoShowTosChangedEvent>,
                                  IListen<UserLoggedOutEvent>,
                                  IListen<TosCompletedEvent>,
                                  IListen<PrivacyPolicyCompletedEvent>,
                                  IListen<FeatureFlagsChangedEvent>
    {
        private readonly IEvents _events;
        private readonly IUserSettingsAndCacheRepository _userRepository;
        private readonly IAppContextRepository _appContextRepository;

        /// <summary>
        /// Replaced on each terms prompt by IsTosCompleted. A TosCompletedEvent that arrives while
        /// this is null completes nothing.
        /// </summary>
        private TaskCompletionSource<bool> _tosAgreedToTcs;
        private TaskCompletionSource<bool> _privacyPolicyAgreedToTcs;
        /// <summary>
        /// This field and the next two may be created by either side and are set back to null by
        /// InterruptOnboarding, so the next cycle needs fresh events.
        /// </summary>
        private TaskCompletionSource<TosState> _tosStateLoadedFromRepositoryTcs;
        private TaskCompletionSource<PrivacyPolicyState> _privacyPolicyStateLoadedFromRepositoryTcs;
        private TaskCompletionSource<bool> _showTosRequiredByUserInfoTcs;
        /// <summary>
        /// Created eagerly and never null. It is replaced only when a logout happens before any
        /// flags have arrived.
        /// </summary>
        private TaskCompletionSource<bool> _featureFlagsLoadedTcs = new TaskCompletionSource<bool>();
        private IEnumerable<FeatureFlag> _featureFlags;
        private CancellationTokenSource _cancelOnboardingCts;
        /// <summary>
        /// Rejects a second Agree call while an earlier call is still awaiting.
        /// </summary>
        private bool _isBusy;

        public OnboardingFlow(IEvents events, IUserSettingsAndCacheRepository userRepository, IAppContextRepository appContextRepository)
        {
            _events = events;
            _userRepository = userRepository;
            _appContextRepository = appContextRepository;
        }

        /// <summary>
        /// Returns false only when a terms or privacy prompt is answered with a decline. Awaits
        /// throw a cancellation exception if logout interrupts the run. For example, stored terms
        /// are not agreed, user info says show, and the answer is false: TosRequestedEvent is
        /// published and false is returned without reaching the privacy step.
        /// </summary>
        public async Task<bool> Agree()
        {
            if (_isBusy)
            {
                throw new InvalidOperationException(
                    $"The operation ({nameof(Agree)}) is not allowed because the object is busy");
            }

            _isBusy = true;
            try
            {
                // Arms cancellation so logout interrupts this run.
                RecreateOnboardingCts();

                // The terms prompt appears only when the stored state is not agreed and user info
                // asks for it. Otherwise the flow goes straight to the privacy step.
                if (!await HasUserAlreadyAgreedTos())
                {
                    if (await IsShowTosRequiredByUserInfo())
                    {
                        _events.PublishAndForget(new TosRequestedEvent());

                        var wasAgreed = await IsTosCompleted();
                        if (!wasAgreed)
                        {
                            return false;
                        }
                    }
                }
                
                // Blocks until the first FeatureFlagsChangedEvent arrives. The privacy step runs
                // only when the TermsOfServicePopup flag is present.
                if((await FeatureFlagsLoaded()).Contains(FeatureFlag.TermsOfServicePopup))
                {
                    if(!await HasUserAlreadyAgreedPrivacyPolicy())
                    {
                        _events.PublishAndForget(new PrivacyPolicyRequestedEvent());

                        var privacyPolicyWasAgreedTo = await IsPrivacyPolicyCompleted();
                        return privacyPolicyWasAgreedTo;
                    }
                }
                
                return true;
            }
            finally
            {
                // Runs on cancellation and errors too, so a later call is not locked out.
                _isBusy = false;
            }
        }

        /// <summary>
        /// Waits only for the first flags event. After that it returns whatever set the latest
        /// event stored.
        /// </summary>
        private async Task<IEnumerable<FeatureFlag>> FeatureFlagsLoaded()
        {
            await _featureFlagsLoadedTcs.Task;
            return _featureFlags;
        }

        /// <summary>
        /// Cancel runs registered callbacks synchronously, so a logout runs InterruptOnboarding
        /// before Handle(UserLoggedOutEvent) returns.
        /// </summary>
        private void RecreateOnboardingCts()
        {
            _cancelOnboardingCts?.Dispose();
            _cancelOnboardingCts = new CancellationTokenSource();
            _cancelOnboardingCts.Token.Register(InterruptOnboarding);
        }

        /// <summary>
        /// Stored state falls back to a new default object. TrySetResult keeps the first loaded
        /// value until an interrupt clears the source.
        /// </summary>
        public async Task Handle(UserRepositoryReadyEvent a)
        {
            if (_tosStateLoadedFromRepositoryTcs == null)
            {
                _tosStateLoadedFromRepositoryTcs = new TaskCompletionSource<TosState>();
            }
            _tosStateLoadedFromRepositoryTcs.TrySetResult((await _userRepository.Get<TosState>()).IfNull(new TosState()));

            if (_privacyPolicyStateLoadedFromRepositoryTcs == null)
            {
                _privacyPolicyStateLoadedFromRepositoryTcs = new TaskCompletionSource<PrivacyPolicyState>();
            }
            _privacyPolicyStateLoadedFromRepositoryTcs.TrySetResult((await _appContextRepository.Get<PrivacyPolicyState>()).IfNull(new PrivacyPolicyState()));            
        }

        /// <summary>
        /// Only the first value in each cycle counts. Later events are ignored until an interrupt
        /// sets the source back to null.
        /// </summary>
        public Task Handle(UserInfoShowTosChangedEvent e)
        {
            return Run(() =>
            {
                if (_showTosRequiredByUserInfoTcs == null)
                {
                    _showTosRequiredByUserInfoTcs = new TaskCompletionSource<bool>();
                }
                _showTosRequiredByUserInfoTcs.TrySetResult(e.ShowTos);
            });
        }

        /// <summary>
        /// Does nothing if Agree has not armed a source since the last interrupt.
        /// </summary>
        public Task Handle(UserLoggedOutEvent e)
        {
            return Run(() => _cancelOnboardingCts?.Cancel());    
        }

        /// <summary>
        /// Only agreement is persisted. A decline is not stored, so the next Agree run prompts
        /// again if user info still asks for it.
        /// </summary>
        public async Task Handle(TosCompletedEvent e)
        {
            if (e.IsAgreedTo)
            {
                await _userRepository.UpsertProperty<TosState, bool>(s => s.IsTosAgreedTo, e.IsAgreedTo);
            }
            _tosAgreedToTcs?.TrySetResult(e.IsAgreedTo);
        }
        
        /// <summary>
        /// Agreement overwrites the stored privacy state. A decline only ends the pending wait.
        /// </summary>
        public async Task Handle(PrivacyPolicyCompletedEvent e)
        {
            if (e.IsAgreedTo)
            {
                await _appContextRepository.Overwrite(new PrivacyPolicyState
                {
                    IsAgreedTo = true
                }.ToOption());
            }
            
            _privacyPolicyAgreedToTcs?.TrySetResult(e.IsAgreedTo);
        }
        
        /// <summary>
        /// Every event replaces the flag list, but the source completes only once.
        /// </summary>
        public Task Handle(FeatureFlagsChangedEvent e)
        {
            return Run(() =>
            {
                _featureFlags = e.Flags; 
                _featureFlagsLoadedTcs.TrySetResult(true);
            });
        }

        /// <summary>
        /// Created here when the user-info event has not yet arrived, so a later handler completes
        /// this same instance.
        /// </summary>
        private Task<bool> IsShowTosRequiredByUserInfo()
        {
            if (_showTosRequiredByUserInfoTcs == null)
            {
                _showTosRequiredByUserInfoTcs = new TaskCompletionSource<bool>();
            }

            return _showTosRequiredByUserInfoTcs.Task;
        }

        /// <summary>
        /// A fresh source for each prompt keeps an earlier answer from settling a new prompt.
        /// </summary>
        private Task<bool> IsTosCompleted()
        {
            _tosAgreedToTcs = new TaskCompletionSource<bool>();
            return _tosAgreedToTcs.Task;
        }
        
        private Task<bool> IsPrivacyPolicyCompleted()
        {
            _privacyPolicyAgreedToTcs = new TaskCompletionSource<bool>();
            return _privacyPolicyAgreedToTcs.Task;
        }

        private async Task<bool> HasUserAlreadyAgreedTos()
        {
            if (_tosStateLoadedFromRepositoryTcs == null)
            {
                _tosStateLoadedFromRepositoryTcs = new TaskCompletionSource<TosState>();
            }
            var tosState = await _tosStateLoadedFromRepositoryTcs.Task;
            return tosState.IsTosAgreedTo;
        }

        private async Task<bool> HasUserAlreadyAgreedPrivacyPolicy()
        {
            if (_privacyPolicyStateLoadedFromRepositoryTcs == null)
            {
                _privacyPolicyStateLoadedFromRepositoryTcs = new TaskCompletionSource<PrivacyPolicyState>();
            }
            var privacyPolicyState = await _privacyPolicyStateLoadedFromRepositoryTcs.Task;
            return privacyPolicyState.IsAgreedTo;
        }

        /// <summary>
        /// Clearing the reference makes a later logout, with no run in progress, a no-op. Each
        /// pending wait is cancelled, so Agree throws instead of hanging. Nulling the sources means
        /// the next run needs a new UserRepositoryReadyEvent and a new user-info event.
        /// </summary>
        private void InterruptOnboarding()
        {
            _cancelOnboardingCts = null;
            
            _tosStateLoadedFromRepositoryTcs?.TrySetCanceled();
            _tosStateLoadedFromRepositoryTcs = null;
            
            _privacyPolicyStateLoadedFromRepositoryTcs?.TrySetCanceled();
            _privacyPolicyStateLoadedFromRepositoryTcs = null;
            
            _showTosRequiredByUserInfoTcs?.TrySetCanceled();
            _showTosRequiredByUserInfoTcs = null;
            
            _tosAgreedToTcs?.TrySetCanceled();
            _tosAgreedToTcs = null;
            
            _privacyPolicyAgreedToTcs?.TrySetCanceled();
            _privacyPolicyAgreedToTcs = null;

            // Flags that are already loaded survive a logout. Only a source still pending is
            // cancelled and replaced.
            if (_featureFlagsLoadedTcs.Task.Status != TaskStatus.RanToCompletion)
            {
                _featureFlagsLoadedTcs.TrySetCanceled();
                _featureFlagsLoadedTcs = new TaskCompletionSource<bool>();
                _featureFlags = null;
            }
        }
    }
}
