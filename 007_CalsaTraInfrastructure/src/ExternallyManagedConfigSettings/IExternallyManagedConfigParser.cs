using DalnoTro.Utils;

namespace CalsaTra.Infrastructure.ExternallyManagedConfigSettings
{
    public interface IExternallyManagedConfigParser
    {
        /// <summary>
        /// Returns a key, value and parse flag for one line. The result is wrapped in an Option, so
        /// a line can yield no entry at all, separate from an entry whose IsParsed is false.
        /// </summary>
        Option<(string Key, string Value, bool IsParsed)> ParseLine(string line);
    }
}
