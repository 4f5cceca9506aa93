/*
 * Message that carries an organization id and the authentication method types found for it.
 * OrganizationViewModel publishes it, and LoginWindowViewModel uses it to configure the login
 * screens and choose the next one.
 */
using System.Collections.Generic;
using CalsaTra.Domain2.LoginFlow;

namespace CalsaTra.Authentication.Organization
{
    public class AuthenticationMethodsLoadedEvent
    {
        public string OrganizationId { get; }
        public IEnumerable<AuthenticationMethodType> AuthenticationMethods { get; }

        public AuthenticationMethodsLoadedEvent(string organizationId, IEnumerable<AuthenticationMethodType> authenticationMethods)
        {
            OrganizationId = organizationId;
            AuthenticationMethods = authenticationMethods;
        }
    }
}
