/*
 * Base command holding one read-only AuthenticationMethodType. Its protected constructor means
 * only derived classes, each fixing a method, create instances.
 */
using CalsaTra.Domain2.LoginFlow;

namespace CalsaTra.Authentication.Events
{
    public class GoToSingleAuthMethodAndStartCmd
    {
        public AuthenticationMethodType AuthenticationMethodType { get; }

        protected GoToSingleAuthMethodAndStartCmd(AuthenticationMethodType authenticationMethodType)
        {
            AuthenticationMethodType = authenticationMethodType;
        }
    }
}
