using System.Collections.Generic;

namespace CalsaTra.Domain.Repository.Migrations.Helpers
{
    /// <summary>
    /// Maps the names of saved Wi-Fi profiles to their SSIDs.
    /// </summary>
    public interface IWiFiProfiles
    {
        IReadOnlyDictionary<string, string> GetSsidsByProfileName();
    }
}
