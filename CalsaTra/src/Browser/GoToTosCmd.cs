using CalsaTra.Boot.Modules;
using CalsaTra.Domain2.Browser;

namespace CalsaTra.Browser
{
    /// <summary>
    /// Opens the terms of service URI with the second base flag set to false.
    /// </summary>
    public class GoToTosCmd : GoToUrlCmdBase
    {
        public GoToTosCmd() : base(InfrastructureModule.TosUri, false)
        {
        }
    }
}
