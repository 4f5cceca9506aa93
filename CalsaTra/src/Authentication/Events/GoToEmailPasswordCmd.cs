/*
 * Fixes the base command's authentication method to EmailPassword through a parameterless
 * constructor.
 */
using CalsaTra.Domain2.LoginFlow;

namespace CalsaTra.Authentication.Events
{
    public class GoToEmailPasswordCmd : GoToSingleAuthMethodAndStartCmd
    {
        public GoToEmailPasswordCmd() : base(AuthenticationMethodType.EmailPassword)
        {
        }
    }
}
