/*
 * Fixes the base command's authentication method to OneLogin through a parameterless constructor.
 */
using CalsaTra.Domain2.LoginFlow;

namespace CalsaTra.Authentication.Events
{
    public class GoToOneLoginCmd : GoToSingleAuthMethodAndStartCmd
    {
        public GoToOneLoginCmd() : base(AuthenticationMethodType.OneLogin)
        {
        }
    }
}
