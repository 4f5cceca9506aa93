/*
 * Fixes the base command's authentication method to AzureAd through a parameterless constructor.
 */
using CalsaTra.Domain2.LoginFlow;

namespace CalsaTra.Authentication.Events
{
    public class GoToAzureCmd : GoToSingleAuthMethodAndStartCmd
    {
        public GoToAzureCmd() : base(AuthenticationMethodType.AzureAd)
        {
        }
    }
}
