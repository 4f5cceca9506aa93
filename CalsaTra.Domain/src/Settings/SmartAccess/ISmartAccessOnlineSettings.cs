using System.Threading.Tasks;

namespace CalsaTra.Domain.Settings.SmartAccess
{
    /// <summary>
    /// Sets the smart access DNS name of this device.
    /// </summary>
    public interface ISmartAccessOnlineSettings
    {
        Task Overwrite(string newValue, bool isForcedLocally = false);
    }
}
