using System.Threading.Tasks;

namespace CalsaTra.Domain.Settings.ExternallyManagedConfigSettings
{
    /// <summary>
    /// Applies the value of one key of the externally managed configuration.
    /// </summary>
    public interface IExternalSettingHandler
    {
        string SettingKey { get; }
        Task Apply(string value, bool isForced);
        Task RemoveForcedLocallyFlag();
    }
}
