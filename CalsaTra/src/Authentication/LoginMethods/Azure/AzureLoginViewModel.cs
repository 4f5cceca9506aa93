/*
 * Specialises Base3rdPartyLoginViewModel for AuthenticationMethodType.AzureAd and passes every
 * service to the base unchanged. It builds DisplayName by inserting the Entra ID title into the
 * shared login-flow template. From CreateLoginAttemptAnalyticsEvent it returns a
 * LoginWithAzureAttempt that carries the success flag.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Dialogs;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Resources;

namespace CalsaTra.Authentication.LoginMethods.Azure
{
    public class AzureLoginViewModel : Base3rdPartyLoginViewModel
    {
        public AzureLoginViewModel(IEvents events, ILoginFlow loginFlow, IDialogs dialogs, ILog log, IAnalytics analytics)
            : base(events, loginFlow, dialogs, log, analytics)
        {
            DisplayName = string.Format(Texts.AccessibilityLoginFlowTemplate, Texts.AccessibilityLoginWithEntraIdTitle);
        }

        public override AuthenticationMethodType AuthenticationType => AuthenticationMethodType.AzureAd;

        protected override AnalyticEventBase CreateLoginAttemptAnalyticsEvent(bool successful)
        {
            return new LoginWithAzureAttempt(successful);
        }
    }
}
