/*
 * Holds the setup of the login-method selection screen: the organization id and the authentication
 * methods to offer. Both change only together through SetConfig, and each goes through Set so
 * bound views see the update.
 */
using System.Collections.Generic;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.General.Screens;
using CalsaTra.Resources;

namespace CalsaTra.Authentication.LoginMethods.Multiple
{
    public class MultipleLoginViewModel : B2BScreen
    {
        public MultipleLoginViewModel(IEvents events, ILog log, IAnalytics analytics) : base(events, log, analytics)
        {
            DisplayName = string.Format(
                Texts.AccessibilityLoginFlowTemplate, 
                Texts.AccessibilityLoginMethodSelectionTitle
            );
        }
        
        /// <summary>
        /// Sequence of methods to offer, held exactly as SetConfig received it.
        /// </summary>
        private IEnumerable<AuthenticationMethodType> _authenticationMethods;

        private string _organization;

        public IEnumerable<AuthenticationMethodType> AuthenticationMethods
        {
            get => _authenticationMethods;
            private set => Set(ref _authenticationMethods, value);
        }

        public string Organization
        {
            get => _organization;
            private set => Set(ref _organization, value);
        }

        /// <summary>
        /// No checks are made, so a null or empty sequence is stored as given.
        /// </summary>
        public void SetConfig(string organizationId, IEnumerable<AuthenticationMethodType> authenticationMethods)
        {
            this.Organization = organizationId;
            this.AuthenticationMethods = authenticationMethods;
        }
    }
}
