using System.Collections.Generic;

namespace CalsaTra.Domain.Repository.Migrations.Helpers
{
    public interface IWiFiProfiles
    {
        IReadOnlyDictionary<string, string> GetSsidsByProfileName();
    }
}
