using DalnoTro.Utils;

namespace CalsaTra.Infrastructure.ExternallyManagedConfigSettings
{
    public interface IExternallyManagedConfigParser
    {
        /// <summary>
        /// Returns a key, value and forced flag for one line. The result is wrapped in an Option, so
        /// a line can yield no entry at all.
        /// </summary>
        Option<(string key, string value, bool isForced)> ParseLine(string line);
    }
}
