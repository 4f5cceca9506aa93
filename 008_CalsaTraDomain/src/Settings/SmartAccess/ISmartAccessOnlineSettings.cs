using System.Threading.Tasks;

namespace CalsaTra.Domain.Settings.SmartAccess
{
    public interface ISmartAccessOnlineSettings
    {
        Task Overwrite(string newValue, bool isForcedLocally = false);
    }
}
