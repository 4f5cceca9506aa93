/*
 * Turns the app's terms-of-service and privacy-policy completion commands into domain events. Both
 * commands share one handler, which maps the command to a completed-step event and publishes it
 * through PublishAndForget.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.User.Events;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.User.AppMessages;

namespace CalsaTra.Service.Communication.User.Listeners
{
    public class UserOnboardingCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly IEvents _events;

        public UserOnboardingCommandsListener(
            IEvents events,
            IMainThread mainThread,
            ILog log,
            IMessagingServer messagingServer)
            : base(mainThread, log, messagingServer)
        {
            _events = events;
        }

        protected override void Subscribe(IMessagingServer messaging)
        {
            messaging.Subscribe<CompleteTosCmd>(CompleteOnboardingStep);
            messaging.Subscribe<CompletePrivacyPolicyCmd>(CompleteOnboardingStep);
        }

        /// <summary>
        /// Unlike the other listeners, this handler does not use RunOnMainThread. The work is not
        /// moved to the main thread or logged, and an unmapped command's exception does not pass
        /// through LogException.
        /// </summary>
        private Task CompleteOnboardingStep(CompleteOnboardingStepCmdBase cmd)
        {
            return SyncTask.Run(() =>
            {
                _events.PublishAndForget(Map(cmd));
            });
        }

        /// <summary>
        /// Dispatches on the runtime command type. IsAgreedTo is copied as-is, so a command with
        /// false still yields a completed event, just with false in it.
        /// </summary>
        private OnboardingStepCompletedBaseEvent Map(CompleteOnboardingStepCmdBase cmd)
        {
            return cmd switch
            {
                CompleteTosCmd => new TosCompletedEvent(cmd.IsAgreedTo),
                CompletePrivacyPolicyCmd => new PrivacyPolicyCompletedEvent(cmd.IsAgreedTo),
                // Allows for graceful termination if Domain service contract was not updated in the meantime
                _ => throw new NotImplementedException("Got unknown " + "OnboardingCommand" + " " + cmd.GetType().Name + ".")
            };
        }
    }
}
