/*
 * Fixes the base command's authentication method to Jumpcloud through a parameterless constructor.
 */
using CalsaTra.Domain2.LoginFlow;

namespace CalsaTra.Authentication.Events
{
    public class GoToJumpCloudCmd : GoToSingleAuthMethodAndStartCmd
    {
        public GoToJumpCloudCmd() : base(AuthenticationMethodType.Jumpcloud)
        {
        }
    }
}
