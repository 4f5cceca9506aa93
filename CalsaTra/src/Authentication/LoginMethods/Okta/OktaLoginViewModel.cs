/*
 * Binds the shared third-party sign-in flow to Okta by supplying the provider type that
 * SignInAsync converts for the login flow and the analytics event recorded for each attempt.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Dialogs;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Resources;

namespace CalsaTra.Authentication.LoginMethods.Okta
{
    public class OktaLoginViewModel : Base3rdPartyLoginViewModel
    {
        public OktaLoginViewModel(
            IEvents events,
            ILoginFlow loginFlow,
            IDialogs dialogs,
            ILog log,
            IAnalytics analytics) : base(events, loginFlow, dialogs, log, analytics)
        {
            // Accessible title built by inserting the Okta title into the shared login-flow
            // template.
            DisplayName = string.Format(
                Texts.AccessibilityLoginFlowTemplate, 
                Texts.AccessibilityLoginWithOktaTitle
            );
        }

        public override AuthenticationMethodType AuthenticationType => AuthenticationMethodType.Okta;
        
        /// <summary>
        /// Called by the base with true after a completed login and with false on each handled
        /// failure.
        /// </summary>
        protected override AnalyticEventBase CreateLoginAttemptAnalyticsEvent(bool successful)
        {
            return new LoginWithOktaAttempt(successful);
        }
    }
}
