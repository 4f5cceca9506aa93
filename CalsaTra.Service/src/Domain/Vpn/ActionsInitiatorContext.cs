/*
 * Holds the Windows username given to the most recent VPN action.
 */
namespace CalsaTra.Service.Domain.Vpn
{
    public class ActionsInitiatorContext
    {
        public string LastInitiatorWindowsUsername { get; set; }
    }
}
