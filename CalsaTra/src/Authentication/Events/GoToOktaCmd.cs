/*
 * Fixes the base command's authentication method to Okta through a parameterless constructor.
 */
using CalsaTra.Domain2.LoginFlow;

namespace CalsaTra.Authentication.Events
{
    public class GoToOktaCmd : GoToSingleAuthMethodAndStartCmd
    {
        public GoToOktaCmd() : base(AuthenticationMethodType.Okta)
        {
        }
    }
}
