/*
 * Holds the Windows username of whoever last asked for a VPN action.
 */
namespace CalsaTra.Service.Vpn
{
    public class ActionsInitiatorContext
    {
        public string LastInitiatorWindowsUsername { get; set; }
    }
}
