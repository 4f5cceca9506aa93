/*
 * Contract that asynchronously overwrites this setting with a single string value.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain2.Settings.SmartAccess
{
    public interface ISmartAccessOnlineSettings
    {
        Task Overwrite(string newValue);
    }
}
