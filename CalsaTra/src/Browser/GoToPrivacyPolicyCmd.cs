/*
 * Command that opens the privacy policy address from InfrastructureModule, passing false to
 * GoToUrlCmdBase.
 */
using CalsaTra.Boot.Modules;
using CalsaTra.Domain2.Browser;

namespace CalsaTra.Browser
{
    public class GoToPrivacyPolicyCmd : GoToUrlCmdBase
    {
        public GoToPrivacyPolicyCmd() : base(InfrastructureModule.PrivacyPolicyUri, false)
        {
        }
    }
}
