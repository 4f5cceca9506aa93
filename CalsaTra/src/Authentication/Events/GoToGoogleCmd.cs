/*
 * Fixes the base command's authentication method to Google through a parameterless constructor.
 */
using CalsaTra.Domain2.LoginFlow;

namespace CalsaTra.Authentication.Events
{
    public class GoToGoogleCmd : GoToSingleAuthMethodAndStartCmd
    {
        public GoToGoogleCmd() : base(AuthenticationMethodType.Google)
        {
        }
    }
}
