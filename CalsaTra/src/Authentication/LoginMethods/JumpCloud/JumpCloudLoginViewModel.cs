/*
 * Binds the shared third-party sign-in flow to JumpCloud by supplying the provider type that
 * SignInAsync converts for the login flow and the analytics event recorded for each attempt.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Dialogs;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Resources;

namespace CalsaTra.Authentication.LoginMethods.JumpCloud
{
    public class JumpCloudLoginViewModel : Base3rdPartyLoginViewModel
    {
        public JumpCloudLoginViewModel(
            IEvents events,
            ILoginFlow loginFlow,
            IDialogs dialogs,
            ILog log,
            IAnalytics analytics) : base(events, loginFlow, dialogs, log, analytics)
        {
            // Accessible title built by inserting the JumpCloud title into the shared login-flow
            // template.
            DisplayName = string.Format(
                Texts.AccessibilityLoginFlowTemplate, 
                Texts.AccessibilityLoginWithJumpCloudTitle
            );
        }

        public override AuthenticationMethodType AuthenticationType => AuthenticationMethodType.Jumpcloud;

        /// <summary>
        /// Called by the base with true after a completed login and with false on each handled
        /// failure.
        /// </summary>
        protected override AnalyticEventBase CreateLoginAttemptAnalyticsEvent(bool successful)
        {
            return new LoginWithJumpCloudAttempt(successful);
        }
    }
}
